<html>
<body>
<a href="http://www.evteno.example/" target="_blank">EvteNo.example</a>
</body>
</html>

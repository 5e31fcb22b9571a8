# Stand-in for the web that LinkDust reads, run as its HTTP proxy: python3 stubs/web.py PORT
# It serves the corpus pages under stubs/pages/HOST/ (index.html for "/"), the advert server's page among
# them (www.evteno.example/get_ads.php), and computes from that corpus the page-rank service that
# stubs/PageRank.cs asks (pagerank.example) and the two closed Yahoo backlink services.
import html, http.server, os, re, sys, urllib.parse

PAGES = os.path.join(os.path.dirname(os.path.abspath(__file__)), "pages")


def corpus():
    """Every corpus page as (host, path, its links)."""
    for host in sorted(os.listdir(PAGES)):
        for folder, _, names in os.walk(os.path.join(PAGES, host)):
            for name in sorted(names):
                full = os.path.join(folder, name)
                path = "/" + os.path.relpath(full, os.path.join(PAGES, host)).replace(os.sep, "/")
                with open(full, "rb") as f:
                    links = re.findall(r"""href=["']?([^"' >]+)""", f.read().decode("latin-1"), re.I)
                yield host, re.sub(r"(^|/)index\.html$", r"\1", path), links


def linking(address):
    """The pages on other hosts that have a link containing address."""
    host = address.split("/")[0]
    return ["http://" + h + p for h, p, links in corpus() if h != host and any(address in l for l in links)]


def target(query):
    """The address asked for in p, without http:// and a trailing /."""
    p = query.get("p", [""])[0]
    return re.sub(r"^http://", "", p).rstrip("/")


def yahoo_cn(query):
    found = linking(target(query))
    if not found:
        return "<html><body><p>没有搜索到结果</p></body></html>"
    b = int(query.get("b", ["1"])[0])
    items = "".join('<li>%d. <a href="%s">%s</a></li>' % (b + i, u, u) for i, u in enumerate(found[b - 1:b + 49]))
    return ('<html><body><p>链向该地址的网页： 共 <strong>%d</strong> 条</p><ul id="siteList">%s</ul></body></html>'
            % (len(found), items))


def yahoo_com(query):
    found = linking(target(query))
    if not found:
        return "<html><body><p>URL not found</p></body></html>"
    b = int(query.get("b", ["1"])[0])
    items = "".join('<li><a class="yschttl" href="%s">%s</a></li>' % (html.escape(u), html.escape(u))
                    for u in found[b - 1:b + 99])
    return "<html><body><strong>Inlinks (%d)</strong><ol>%s</ol></body></html>" % (len(found), items)


def page_rank(query):
    """The number of corpus pages on other hosts that link to the page's host, at most 10."""
    host = re.sub(r"^http://", "", query.get("url", [""])[0]).split("/")[0]
    return str(min(10, len(linking(host))))


SERVICES = {
    ("sitemap.cn.yahoo.com", "/search"): yahoo_cn,
    ("siteexplorer.search.yahoo.com", "/advsearch"): yahoo_com,
    ("pagerank.example", "/rank"): page_rank,
}


class Handler(http.server.BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        host = (url.hostname or self.headers.get("Host", "").split(":")[0]).lower()
        service = SERVICES.get((host, url.path))
        if service:
            body = service(urllib.parse.parse_qs(url.query)).encode("utf-8")
        else:
            file = os.path.join(PAGES, host, url.path.lstrip("/")) + ("index.html" if url.path.endswith("/") else "")
            if not os.path.isfile(file):
                self.send_error(404)
                return
            with open(file, "rb") as f:
                body = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "text/html")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()

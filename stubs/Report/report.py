#!/usr/bin/env python3
# Stand-in for the application's report script (Plugins/ZALRAZO/Assets/Python/Report/report.py, which the commit
# lacks), as ZALRAZO.Unity.Report.Generate runs it:
#   report.py -json <data.json> -tpl <template.html> -html <out.html> [-pdf <out.pdf>] [--json-dump] [--preview-html]
# It fills the template's {{ path }} fields (dotted names and list indices into the JSON, e.g. {{ user.name }},
# {{ steps.0.title }}; HTML-escaped) and writes the HTML. With -pdf it also writes a plain PDF of the page's text
# (Helvetica, A4, one line per text line of the HTML, no layout or images). A template given by a name that does not
# exist as a path is looked for in the "templates" folder beside this script. --json-dump prints the JSON read;
# --preview-html only prints the HTML path (no browser here). Errors go to stderr with exit code 1.
import argparse
import html
import json
import os
import re
import sys

FIELD = re.compile(r"\{\{\s*([^}\s]+)\s*\}\}")


def lookup(data, path):
    value = data
    for part in path.split("."):
        if isinstance(value, list) and part.isdigit() and int(part) < len(value):
            value = value[int(part)]
        elif isinstance(value, dict) and part in value:
            value = value[part]
        else:
            return ""
    if isinstance(value, str):
        return value
    if isinstance(value, bool):
        return "true" if value else "false"
    if isinstance(value, (int, float)):
        return str(value)
    return json.dumps(value, ensure_ascii=False)


def fill(template, data):
    return FIELD.sub(lambda m: html.escape(lookup(data, m.group(1))), template)


def find_template(name):
    if os.path.isfile(name):
        return name
    beside = os.path.join(os.path.dirname(os.path.abspath(__file__)), "templates", name)
    if os.path.isfile(beside):
        return beside
    raise FileNotFoundError("template not found: " + name)


def text_lines(page):
    page = re.sub(r"(?is)<(script|style)[^>]*>.*?</\1>", "", page)
    page = re.sub(r"(?i)<br\s*/?>|</(p|div|h[1-6]|li|tr|title)>", "\n", page)
    text = html.unescape(re.sub(r"<[^>]+>", "", page))
    return [" ".join(line.split()) for line in text.splitlines() if line.strip()]


def pdf_escape(line):
    data = line.encode("cp1252", "replace").decode("latin-1")
    return data.replace("\\", "\\\\").replace("(", "\\(").replace(")", "\\)")


def write_pdf(lines, path):
    per_page = 60
    pages = [lines[i:i + per_page] for i in range(0, max(len(lines), 1), per_page)] or [[]]
    objects = ["<< /Type /Catalog /Pages 2 0 R >>", None,
               "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"]
    kids = []
    for page in pages:
        stream = "BT /F1 11 Tf 14 TL 50 800 Td\n" + "".join("(%s) Tj T*\n" % pdf_escape(l) for l in page) + "ET"
        objects.append("<< /Length %d >>\nstream\n%s\nendstream" % (len(stream.encode("latin-1")), stream))
        objects.append("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents %d 0 R >>" % len(objects))
        kids.append("%d 0 R" % len(objects))
    objects[1] = "<< /Type /Pages /Kids [%s] /Count %d >>" % (" ".join(kids), len(kids))
    out = b"%PDF-1.4\n"
    offsets = []
    for number, body in enumerate(objects, 1):
        offsets.append(len(out))
        out += ("%d 0 obj\n%s\nendobj\n" % (number, body)).encode("latin-1")
    xref = len(out)
    out += ("xref\n0 %d\n0000000000 65535 f \n" % (len(objects) + 1)).encode("latin-1")
    out += "".join("%010d 00000 n \n" % o for o in offsets).encode("latin-1")
    out += ("trailer\n<< /Size %d /Root 1 0 R >>\nstartxref\n%d\n%%%%EOF\n" % (len(objects) + 1, xref)).encode("latin-1")
    with open(path, "wb") as f:
        f.write(out)


def main():
    parser = argparse.ArgumentParser(description="Fills an HTML report template from a JSON file.")
    parser.add_argument("-json", required=True)
    parser.add_argument("-tpl", required=True)
    parser.add_argument("-html", required=True)
    parser.add_argument("-pdf")
    parser.add_argument("--json-dump", action="store_true")
    parser.add_argument("--preview-html", action="store_true")
    args = parser.parse_args()
    try:
        with open(args.json, encoding="utf-8-sig") as f:
            data = json.load(f)
        with open(find_template(args.tpl), encoding="utf-8") as f:
            page = fill(f.read(), data)
        with open(args.html, "w", encoding="utf-8") as f:
            f.write(page)
        if args.pdf:
            write_pdf(text_lines(page), args.pdf)
    except (OSError, ValueError) as e:
        print("report: %s" % e, file=sys.stderr)
        return 1
    if args.json_dump:
        print(json.dumps(data, indent=2, ensure_ascii=False))
    if args.preview_html:
        print("preview: " + os.path.abspath(args.html))
    return 0


if __name__ == "__main__":
    sys.exit(main())

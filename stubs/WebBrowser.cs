// Stand-in for the WebBrowser control's HTML engine, which these machines lack (mono's WebBrowser
// has no engine packaged, so its ReadyState never reaches Complete). It is declared in
// Com.HP.App.Alerts so that the names CheckerSpotRequest.ParseResponse writes resolve to it before
// those of "using System.Windows.Forms". Setting DocumentText parses the page: every start tag
// with its attributes (double-quoted, single-quoted or bare values, names compared ignoring
// case, the first of a repeated attribute kept), character references in values decoded; what
// stands in a comment is no element.
using System;
using System.Collections;
using System.Net;
using System.Windows.Forms;

namespace Com.HP.App.Alerts
{
    public class WebBrowser : IDisposable
    {
        string _documentText;
        HtmlDocument _document;

        public string DocumentText
        {
            get { return _documentText; }
            set
            {
                _documentText = value;
                _document = new HtmlDocument(value ?? "");
            }
        }

        public WebBrowserReadyState ReadyState
        {
            get { return (_document != null) ? WebBrowserReadyState.Complete : WebBrowserReadyState.Uninitialized; }
        }

        public HtmlDocument Document
        {
            get { return _document; }
        }

        public void Dispose()
        {
            _document = null;
        }
    }

    public class HtmlDocument
    {
        ArrayList _elements = new ArrayList();

        internal HtmlDocument(string page)
        {
            int i = 0;
            while ((i = page.IndexOf('<', i)) >= 0)
            {
                if (string.CompareOrdinal(page, i, "<!--", 0, 4) == 0)
                {
                    int end = page.IndexOf("-->", i + 4, StringComparison.Ordinal);
                    i = (end < 0) ? page.Length : end + 3;
                }
                else if ((i + 1 < page.Length) && char.IsLetter(page[i + 1]))
                {
                    i = ReadStartTag(page, i + 1);
                }
                else
                {
                    i++;
                }
            }
        }

        public HtmlElementCollection GetElementsByTagName(string name)
        {
            ArrayList found = new ArrayList();
            foreach (HtmlElement element in _elements)
            {
                if (string.Equals(element.TagName, name, StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(element);
                }
            }
            return new HtmlElementCollection(found);
        }

        /// <summary>
        /// Reads the tag whose name starts at i and returns the index after it. A tag that the page
        /// ends inside is dropped.
        /// </summary>
        int ReadStartTag(string page, int i)
        {
            int n = page.Length;
            int start = i;
            while ((i < n) && !IsSpace(page[i]) && (page[i] != '/') && (page[i] != '>'))
            {
                i++;
            }
            HtmlElement element = new HtmlElement(page.Substring(start, i - start));
            while ((i < n) && (page[i] != '>'))
            {
                if (IsSpace(page[i]) || (page[i] == '/'))
                {
                    i++;
                    continue;
                }
                // A name may start with '=', as in an HTML parser.
                start = i++;
                while ((i < n) && !IsSpace(page[i]) && (page[i] != '/') && (page[i] != '>') && (page[i] != '='))
                {
                    i++;
                }
                string name = page.Substring(start, i - start);
                string value = "";
                int equals = SkipSpaces(page, i);
                if ((equals < n) && (page[equals] == '='))
                {
                    i = SkipSpaces(page, equals + 1);
                    if ((i < n) && ((page[i] == '"') || (page[i] == '\'')))
                    {
                        int end = page.IndexOf(page[i], i + 1);
                        end = (end < 0) ? n : end;
                        value = page.Substring(i + 1, end - i - 1);
                        i = Math.Min(end + 1, n);
                    }
                    else
                    {
                        start = i;
                        while ((i < n) && !IsSpace(page[i]) && (page[i] != '>'))
                        {
                            i++;
                        }
                        value = page.Substring(start, i - start);
                    }
                }
                element.SetAttribute(name, WebUtility.HtmlDecode(value));
            }
            if (i >= n)
            {
                return n;
            }
            _elements.Add(element);
            return i + 1;
        }

        static int SkipSpaces(string page, int i)
        {
            while ((i < page.Length) && IsSpace(page[i]))
            {
                i++;
            }
            return i;
        }

        static bool IsSpace(char c)
        {
            return (c == ' ') || (c == '\t') || (c == '\n') || (c == '\r') || (c == '\f');
        }
    }

    public class HtmlElementCollection : IEnumerable
    {
        ArrayList _elements;

        internal HtmlElementCollection(ArrayList elements)
        {
            _elements = elements;
        }

        public IEnumerator GetEnumerator()
        {
            return _elements.GetEnumerator();
        }
    }

    public class HtmlElement
    {
        string _tagName;
        Hashtable _attributes = new Hashtable(StringComparer.OrdinalIgnoreCase);

        internal HtmlElement(string tagName)
        {
            _tagName = tagName;
        }

        internal string TagName
        {
            get { return _tagName; }
        }

        /// <summary>
        /// Returns an empty string for an attribute the element does not have.
        /// </summary>
        public string GetAttribute(string name)
        {
            return (string)_attributes[name] ?? "";
        }

        internal void SetAttribute(string name, string value)
        {
            if (!_attributes.ContainsKey(name))
            {
                _attributes[name] = value;
            }
        }
    }
}

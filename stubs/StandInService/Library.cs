// Stand-in for the research content behind the services: the documents shipped beside it
// (Documents.xml), and the citations, quotations and treatments that it finds in a text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

namespace StandInService
{
    internal class Document
    {
        public string Id, Cite, Title, Type, Date, Author, Client, Matter, Text;
    }

    internal static class Library
    {
        private static readonly Regex CaseCite = new Regex(@"\b\d{1,4} (?:U\.S\.|S\. ?Ct\.|F\.(?:2d|3d|4th)?|F\. ?Supp\.(?: [23]d)?) \d{1,5}(?:, \d{1,5})?");
        private static readonly Regex StatuteCite = new Regex(@"\b\d{1,3} U\.S\.C\. §+ ?\d+[a-z]?");
        private static readonly Regex Quoted = new Regex("[\"\u201C]([^\"\u201D]{3,}?)[\"\u201D]");
        private static readonly Regex SentenceEnd = new Regex(@"(?<=[a-z0-9)][.!?][""\u201D]?)(?<!\bv\.)\s+(?=[""\u201C]?[A-Z])");
        private static readonly Regex Negative = new Regex(@"overrul|revers|question|criticiz|declin|disapprov", RegexOptions.IgnoreCase);
        private static readonly Regex Positive = new Regex(@"follow|affirm|adopt|approv|relied on", RegexOptions.IgnoreCase);

        public static readonly List<Document> Documents = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Documents.xml"))
            .Elements("document")
            .Select(e => new Document
            {
                Id = (string)e.Attribute("id"),
                Cite = (string)e.Attribute("cite"),
                Title = (string)e.Attribute("title"),
                Type = (string)e.Attribute("type"),
                Date = (string)e.Attribute("date"),
                Author = (string)e.Attribute("author"),
                Client = (string)e.Attribute("client"),
                Matter = (string)e.Attribute("matter"),
                Text = e.Value
            })
            .ToList();

        /// <summary>
        /// The document text of a request body: its DocumentText or Text element where it has
        /// one, else all the text of the XML, else the body itself.
        /// </summary>
        public static string DocumentText(string body)
        {
            XElement root;
            try
            {
                root = XElement.Parse(body);
            }
            catch (XmlException)
            {
                return body;
            }
            XElement text = root.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == "DocumentText" || e.Name.LocalName == "Text");
            return (text ?? root).Value;
        }

        /// <summary>
        /// The case citations of a text, pin cites included, in the order that they stand.
        /// </summary>
        public static List<string> CaseCites(string text)
        {
            return CaseCite.Matches(text).Cast<Match>().Select(m => m.Value).ToList();
        }

        public static List<string> Statutes(string text)
        {
            return StatuteCite.Matches(text).Cast<Match>().Select(m => m.Value).ToList();
        }

        /// <summary>
        /// The text with each citation in a cite element.
        /// </summary>
        public static string MarkCitations(string text)
        {
            return StatuteCite.Replace(CaseCite.Replace(text, "<cite>$0</cite>"), "<cite>$0</cite>");
        }

        public static List<string> Quotations(string text)
        {
            return Quoted.Matches(text).Cast<Match>().Select(m => m.Groups[1].Value).ToList();
        }

        /// <summary>
        /// A citation without its pin cite: "512 U.S. 901, 905" gives "512 U.S. 901".
        /// </summary>
        public static string ParentCite(string cite)
        {
            int comma = cite.IndexOf(',');
            return comma < 0 ? cite : cite.Substring(0, comma);
        }

        public static Document ByCite(string cite)
        {
            string parent = ParentCite(cite);
            return Documents.FirstOrDefault(d => d.Cite == parent);
        }

        public static Document ById(string id)
        {
            return Documents.FirstOrDefault(d => d.Id == id);
        }

        /// <summary>
        /// The documents that cite a document, each with the sentence that cites it.
        /// </summary>
        public static IEnumerable<Tuple<Document, string>> CitingReferences(Document cited)
        {
            if (string.IsNullOrEmpty(cited.Cite))
            {
                yield break;
            }
            foreach (Document citing in Documents.Where(d => d != cited))
            {
                string sentence = SentenceEnd.Split(citing.Text).FirstOrDefault(s => s.Contains(cited.Cite));
                if (sentence != null)
                {
                    yield return Tuple.Create(citing, sentence);
                }
            }
        }

        /// <summary>
        /// How a sentence treats the authority that it cites: Negative, Positive or Neutral.
        /// </summary>
        public static string Treatment(string sentence)
        {
            return Negative.IsMatch(sentence) ? "Negative" : Positive.IsMatch(sentence) ? "Positive" : "Neutral";
        }

        /// <summary>
        /// The Shepard's signal of a citation, from how the documents that cite it treat it.
        /// </summary>
        public static string Signal(string cite)
        {
            Document cited = ByCite(cite);
            if (cited == null)
            {
                return "NoInfo";
            }
            List<string> treatments = CitingReferences(cited).Select(r => Treatment(r.Item2)).ToList();
            return treatments.Contains("Negative") ? "Warning" : treatments.Contains("Positive") ? "Positive" : "Neutral";
        }
    }
}

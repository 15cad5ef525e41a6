/*
 * Talks over HTTP to a local search application at the address in the preferences, adding the
 * current session id to every URL as a query parameter and sending the Windows default
 * credentials. The state check stores in Preferences whether the service supports OR filters, and
 * the search XML builder reads that flag to decide whether to group filters, so the state should
 * be read before a search. Search posts an XML request and reads a JSON reply into typed objects,
 * while the scorecard call reads raw JSON and walks it as nested dictionaries. The public calls
 * write exceptions to the trace and return a default result instead of throwing.
 */
using System;

namespace Telbeno.Zalsatia.ClientProxy
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.IO.Compression;
    using System.Net;
    using System.Runtime.Serialization.Json;
    using System.Security;
    using System.Text;
    using System.Web.Script.Serialization;
    using System.Windows;
    using Telbeno.Zalsatia.Common;
    using Telbeno.Zalsatia.Helper;
    using Telbeno.Zalsatia.Logger;

    public class LocalLSAIntegrationMgr : BaseServiceClient
    {        
        /// <summary>
        /// Returns LSAState.Ready as a string only when the reply says the service is enabled and
        /// its search engine status matches "Ready" ignoring case. Any exception gives Disabled,
        /// and every other reply gives Idle.
        /// </summary>
        public static string GetLocalLsaState()
        {
            // The flag is cleared first, so a failed or not-ready check leaves OR filters off.
            // Only the ready path sets it, from the engine's OR_FILTERS option.
            Preferences.Current.LsaORfilterEnabled = false;
            string localLsaFAppUrl = Preferences.Current.LsaFappUrl;
            string authurl = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("LSAFAppAuthurl");

            // The URL takes the form {app url}{auth path}?LNSessionId={session id}. Neither part
            // is encoded here.
            string fullurl = string.Format("{0}{1}?{2}={3}", localLsaFAppUrl, authurl, "LNSessionId", Preferences.Current.LNSessionId);

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(fullurl));
                request.Method = "GET";
                request.ContentType = "application/json";
                request.Headers.Add("Access-Control-Allow-Origin", "https://research-portal.example");
                request.UseDefaultCredentials = true;
                // Lets the reply stream be decompressed before the JSON serializer reads it.
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                // Get the response.
                using (WebResponse webResponse = request.GetResponse())
                {
                    // A reply that lacks props, searchEngine or options throws a
                    // NullReferenceException on the next lines. The catch turns that into
                    // Disabled.
                    LSAStatusData response = (LSAStatusData)new DataContractJsonSerializer(typeof(LSAStatusData)).ReadObject(webResponse.GetResponseStream());
                    if (response != null)
                    {
                        if (response.props.enabled)
                        {
                            if (response.props.searchEngine.status.Equals(LSAState.Ready.ToString(), StringComparison.CurrentCultureIgnoreCase))
                            {
                                Preferences.Current.LsaORfilterEnabled = response.props.searchEngine.options.OR_FILTERS;
                                return LSAState.Ready.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception execp)
            {
                AddInTrace.WriteException(execp);
                return LSAState.Disabled.ToString();
            }

            // Reached when the reply is null, the service is not enabled, or the engine status is
            // anything other than Ready.
            return LSAState.Idle.ToString();
        }

        /// <summary>
        /// Search result from Local LSA
        /// </summary>
        /// <param name="SearchText"></param>
        /// <param name="StartNumber"></param>
        /// <param name="ItemsPerPage"></param>
        /// <param name="Sortby"></param>
        /// <returns></returns>
        public static LocalLSASearchDocumentResponse GetLocalLSASearchResult(string SearchText, int StartNumber, int ItemsPerPage, string Sortby, ObservableCollection<AndPostFilters> andFilterValue)
        {

            // A request that fails before the reply is read returns this empty instance, whose
            // members are all null, so callers do not get an exception.
            LocalLSASearchDocumentResponse lsaResult = new LocalLSASearchDocumentResponse();
            string localLsaFAppUrl = Preferences.Current.LsaFappUrl;
            string searchurl = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("LSAFAppSearchurl");
            string fullurl = string.Format("{0}{1}?{2}={3}", localLsaFAppUrl, searchurl, "LNSessionId", Preferences.Current.LNSessionId);
            try
            {
                //LSA FApp API supports XML. Formed xml payload will be sent to get the search results
                string xml = GetLSASearchXMLContent(SearchText, StartNumber, ItemsPerPage, Sortby, andFilterValue);
                // The body is encoded as UTF-8 bytes, and the write below uses the byte count,
                // which differs from the string length when the search text has non-ASCII
                // characters.
                byte[] byteArray = Encoding.UTF8.GetBytes(xml);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(fullurl));
                request.Method = "POST";
                // The service takes an XML body but answers with JSON, so Accept and ContentType
                // differ.
                request.Accept = "application/json";
                request.ContentType = "text/xml";
                request.Headers.Add("Access-Control-Allow-Origin", "https://research-portal.example");
                request.UseDefaultCredentials = true;
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                // The body has to be written and its stream closed before GetResponse sends the
                // request.
                using (Stream dataStream = request.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }

                using (WebResponse webResponse = request.GetResponse())
                {
                    // The serializer maps JSON keys onto the properties of the response classes by
                    // name.
                    lsaResult = (LocalLSASearchDocumentResponse)new DataContractJsonSerializer(typeof(LocalLSASearchDocumentResponse)).ReadObject(webResponse.GetResponseStream());
                    if (lsaResult != null)
                        return lsaResult;
                }
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
                return lsaResult;
            }

            return lsaResult;
        }



        /// <summary>
        /// Returns an empty list when no doc id has text, and in that case no request is sent.
        /// Otherwise it returns the parsed scorecards, or the empty list if anything throws.
        /// </summary>
        public static LocalLSACiteScorecardList GetLocalLsaCitationScorecard(Collection<string> docIds)
        {
            LocalLSACiteScorecardList localLsaCiteScorecardList = new LocalLSACiteScorecardList();
            // Set once at least one id is added, which decides whether the request goes out at
            // all.
            bool isValidDocID = false;
            string localLsaFAppUrl = Preferences.Current.LsaFappUrl;
            string citeScoreUrl = TelbenoConfiguration.TelbenoConfigurationInstance.GetSingleValue("LSAFAppCiteScoreurl");  
            string fullurl = string.Format("{0}{1}?{2}={3}", localLsaFAppUrl, citeScoreUrl, "LNSessionId", Preferences.Current.LNSessionId);
            try
            {
                if (docIds != null)
                {
                    for (int i = 0; i < docIds.Count; i++)
                    {                        
                        var str = docIds[i];
                        // Ids that are blank or all whitespace are skipped, and the rest are
                        // appended exactly as given. For example, "d1", " ", "d2" adds
                        // "&id=d1&id=d2".
                        if (str.Trim().Length > 0)
                        {
                            isValidDocID = true;
                            string parameterList = string.Format("&{0}={1}", "id", str);
                            fullurl += parameterList;
                        }
                    }
                }

                if (isValidDocID)
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(fullurl));
                    request.Method = "GET";                   
                    request.Headers.Add("Access-Control-Allow-Origin", "https://research-portal.example");
                    request.UseDefaultCredentials = true;
                    request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    string citeScorecardResponse = string.Empty;

                    using (WebResponse webResponse = request.GetResponse())
                    {
                        // The whole body is read as text, because the parser below deserializes
                        // from a string.
                        using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                        {
                            citeScorecardResponse = streamReader.ReadToEnd();
                        }
                    }

                    localLsaCiteScorecardList = GetLsaCiteScorecardFromJsonResponse(citeScorecardResponse);

                    if (localLsaCiteScorecardList != null)
                        return localLsaCiteScorecardList;
                }
            }
            catch (Exception exp)
            {
                AddInTrace.WriteException(exp);
                return localLsaCiteScorecardList;
            }

            return localLsaCiteScorecardList;
        }

        /// <summary>
        /// Expects a top-level object whose values are objects keyed by doc id. Each doc maps a key
        /// containing "citations" to a total, and every other key (a category) to an object holding
        /// "count" plus arrays of citations with cite, name and docid. For
        /// {"r":{"D1":{"citations":3,"negative":{"count":1,"items":[{"cite":"C","docid":"X"}]}}}}
        /// the result is one entry, D1, with a total of 3 and one "negative" scorecard with a count
        /// of 1 holding one citation.
        /// </summary>
        private static LocalLSACiteScorecardList GetLsaCiteScorecardFromJsonResponse(string citeScorecardResponse)
        {
            LocalLSACiteScorecardList localLsaCiteScorecardList = new LocalLSACiteScorecardList();

            try
            {
                JavaScriptSerializer javaScriptSerializer = new JavaScriptSerializer();
                //we cannot serialize the n number of nodes in the Json response to a fixed c# object.
                //Hence, we have serialized it to a object type, and then extracted values from it.
                dynamic citeScoreCardObj = javaScriptSerializer.Deserialize(citeScorecardResponse, typeof(object));
                localLsaCiteScorecardList.CiteScoreList = new ObservableCollection<LsaCiteScorecarddetails>();
                // These first instances are replaced inside the loops and never added themselves.
                LsaCiteScorecarddetails lsaCiteScorecarddetails = new LsaCiteScorecarddetails();
                LsaCiteScorecard lsaCiteScorecard = null;
                //extract each ScoreCard first

                foreach(dynamic citeScore in citeScoreCardObj)
                {
                    //citeScore.Value : Dictionary<string, object>
                    foreach (KeyValuePair<string, object> citeScoreInfo in (Dictionary<string, object>)citeScore.Value)
                    {
                        lsaCiteScorecarddetails = new LsaCiteScorecarddetails();
                        lsaCiteScorecarddetails.DocId = citeScoreInfo.Key; // first key is a doc id
                        lsaCiteScorecarddetails.CitationsList = new ObservableCollection<LsaCiteScorecard>();
                        //extract all the citations for a doc

                        foreach (KeyValuePair<string, object> docCiteInfo in (Dictionary<string, object>)citeScoreInfo.Value)
                        {
                            // The test uses Contains, so any key containing "citations" is read as
                            // the doc's total and not as a category.
                            if (docCiteInfo.Key.Contains("citations"))
                            {
                                lsaCiteScorecarddetails.CitationTotalCount = Convert.ToInt32(docCiteInfo.Value);
                                continue;
                            }

                            lsaCiteScorecard = new LsaCiteScorecard();
                            lsaCiteScorecard.LsaCitationList = new List<LsaCitation>();
                            // Every other value must be a JSON object, or this cast throws. The
                            // caller then returns the empty list it created.
                            Dictionary<string, object> citationObj = (Dictionary<string, object>)docCiteInfo.Value;
                            // Each scorecard keeps its parent doc id and takes its category key,
                            // such as a validation or negative group, as its name.
                            lsaCiteScorecard.DocId = lsaCiteScorecarddetails.DocId;
                            //Set Name value of citeScoreCard as Validations, Negative etc
                            lsaCiteScorecard.Name = docCiteInfo.Key;

                            foreach (KeyValuePair<string, object> info in citationObj)
                            {
                                //Extract ScoreCard Count here and set the Citation Count property of LsaCiteScorecard
                                if (info.Key.Equals("count", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // Matched ignoring case, so "Count" also sets the category's
                                    // count.
                                    lsaCiteScorecard.CitationCount = Convert.ToInt32(info.Value);
                                    continue;
                                }
                                                                
                                // Every key other than "count" must hold an array of objects
                                // (object[] on .NET, ArrayList on Mono). A scalar value throws here.
                                object[] citationList = new System.Collections.ArrayList((System.Collections.ICollection)citationObj[info.Key]).ToArray();
                                //For every ScoreCard, there will be a number of citations
                                //e.g for validations, there will be a number of citations that are voilate, establish.
                                //Extract each citation in the below loop and create a LsaCitation object                                
                                foreach (Dictionary<string, object> obj in citationList)
                                {
                                    // Each citation dictionary becomes one candidate citation.
                                    // Keys other than cite, name and docid are ignored.
                                    LsaCitation lsaCitation = new LsaCitation();
                                    foreach (KeyValuePair<string, object> value in obj)
                                    {
                                        if (value.Key.Equals("cite", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            lsaCitation.Cite = value.Value.ToString();
                                        }
                                        else if (value.Key.Equals("name", StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            lsaCitation.Name = value.Value.ToString();
                                            // The image resource path is built from the category
                                            // name, so category "negative" gives
                                            // ".../Images/lsanegative.png".
                                            lsaCitation.ImageUrl = "/Telbeno.Lmo.Gadgets;component/Images/lsa" + lsaCiteScorecard.Name + ".png";
                                        }
                                        else
                                        {
                                            if (value.Key.Equals("docid", StringComparison.CurrentCultureIgnoreCase))
                                            {
                                                lsaCitation.DocumentId = value.Value.ToString();
                                            }
                                        }
                                    }

                                    //Add the citation only if both Cite and DocId are available,
                                    //whatever the order of the keys in the JSON
                                    if (!(string.IsNullOrWhiteSpace(lsaCitation.Cite)) &&
                                        !(string.IsNullOrWhiteSpace(lsaCitation.DocumentId)))
                                    {
                                        // A citation missing either field is dropped, but the
                                        // category's count is left as the server sent it.
                                        lsaCiteScorecard.LsaCitationList.Add(lsaCitation);
                                    }
                                }
                            }
                            // A category is added even when none of its citations passed the check
                            // above.
                            lsaCiteScorecarddetails.CitationsList.Add(lsaCiteScorecard);
                        }
                        localLsaCiteScorecardList.CiteScoreList.Add(lsaCiteScorecarddetails);
                    }
                }
                return localLsaCiteScorecardList;
            }
            catch
            {
                // The exception is passed on to the caller, which logs it and returns its own
                // empty list.
                throw;
            }
        }

        /// <summary>
        /// Builds the XML search request as text. Each filter group adds one filter element per
        /// choice, with the group's FilterTitleValue as the name. When the OR flag is set, each
        /// group is wrapped in orfilter, and all groups sit inside one andfilter. With the flag on,
        /// group "court" with values "A" and "B" gives &lt;orfilter&gt;&lt;filter name="court"
        /// value="A" /&gt;&lt;filter name="court" value="B" /&gt;&lt;/orfilter&gt;.
        /// </summary>
        private static string GetLSASearchXMLContent(string SearchText, int StartNumber, int ItemsPerPage, string Sortby, ObservableCollection<AndPostFilters> andFilterValue)
        {
            StringBuilder FilterDetails = new StringBuilder();
            // A null or empty collection leaves the andfilter element empty.
            if (andFilterValue != null && andFilterValue.Count > 0)
            {
                foreach (AndPostFilters filterPodValue in andFilterValue)
                {
                    if (Preferences.Current.LsaORfilterEnabled)
                    {
                        FilterDetails.AppendFormat("<orfilter>");
                    }

                    foreach (FilterDetail filterVal in filterPodValue.FilterDetailList)
                    {
                        // SecurityElement.Escape replaces &, <, >, quotes and apostrophes, so
                        // filter values cannot break the attribute quoting.
                        FilterDetails.AppendFormat("<filter name=\"{0}\" value=\"{1}\" />", SecurityElement.Escape(filterPodValue.FilterTitleValue), SecurityElement.Escape(filterVal.FilterDetailValue));
                    }

                    if (Preferences.Current.LsaORfilterEnabled)
                    {
                        FilterDetails.AppendFormat("</orfilter>");
                    }
                }
            }

            // The element order is fixed: session id, output options (paging, teasers, signals,
            // sort order), then the query list with global filters and the query text.
            StringBuilder DraftSearchXML = new StringBuilder();

            DraftSearchXML.AppendLine("<searchrequest type=\"application/atom+xml\" domain=\"services\" method=\"POST\">");

            DraftSearchXML.AppendLine("<LNSessionId>" + SecurityElement.Escape(Preferences.Current.LNSessionId) + "</LNSessionId><outputoptions>");

            // StartNumber and ItemsPerPage are written as given; no range is checked here.
            DraftSearchXML.AppendLine("<start>" + StartNumber.ToString() + "</start><num>" + ItemsPerPage.ToString() + "</num>" +
            "<teasers>true</teasers><staticteaser>false</staticteaser><signals>true</signals>");


            DraftSearchXML.AppendLine("<orderby>" + SecurityElement.Escape(Sortby) + "</orderby></outputoptions>" +
                                        "<querylist>" + "<globalfilters>" + "<filters><andfilter>" + FilterDetails.ToString() + "</andfilter>" +
                                        "</filters>");
            // The user's search text is escaped, so characters such as & or < stay text inside the
            // q element, and qlang marks it as a Boolean query.
            DraftSearchXML.AppendLine("</globalfilters><queries><query><q name=\"Original Search\" originalsearch=\"true\">" + SecurityElement.Escape(SearchText) + "</q>");

            DraftSearchXML.AppendLine("<qlang>Boolean</qlang></query></queries></querylist></searchrequest>");

            return DraftSearchXML.ToString();
        }
    }
}

using System; // for exceptions
using System.Collections; // for ArrayList
using System.Collections.Generic; // for working with Lists, Dictionaries, etc
using System.Xml; // for parsing XML

namespace MsatReportBuilder
{
	/// <summary>
	/// Contains the functions for performing the specific tasks 
	/// required to create the MSAT report
	/// </summary>
	public class MsatReportBuilder
	{
		#region "Constants"
		/// <summary>
		/// IMG tag for a RED dot
		/// </summary>
		protected const string DotRed = @"<img  style=""width: 10px; height: 10px;"" alt="""" src=""images/dot_red.gif"">";
		/// <summary>
		/// IMG tag for a YELLOW dot
		/// </summary>
		protected const string DotYellow = @"<img  style=""width: 10px; height: 10px;"" alt="""" src=""images/dot_yellow.gif"">";
		/// <summary>
		/// IMG tag for a GREEN dot
		/// </summary>
		protected const string DotGreen = @"<img  style=""width: 10px; height: 10px;"" alt="""" src=""images/dot_green.gif"">";
		#endregion

		#region "Function to add subcategory specific row to findings and recommendation tables"

		/// <summary>
		/// Parses report HTML for subcategory markers
		/// inserts data specific for for each subcategory marker back into the report HTML
		/// result set dictionary parameter key is the answer id and value is the result
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="HtmlTemplate">Report HTML to parse</param>
		/// <param name="ResultSet">List of id's of answers that tested true and their result</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns>Report HTML</returns>
		public string AddSubcategoryTables(XmlDocument ReportLibrary, string HtmlTemplate, 
			Dictionary<string, bool> ResultSet, string LanguageID)
		{
			// marker variables
			// expected marker: "<!--Subcategory Table %ID%-->"
			string sTableClose = "</table>";
			var iMarkerStart = 0;
			int iMarkerFinish;
			string sMarkerValue;
			string sSubcategoryName;
			XmlNodeList xmlNodeListSubcategory;
			string sAnswerID;
			bool bAnswerResult;
			string sSubcategoryHtml = "";

			// validate input
			if (HtmlTemplate.Length == 0) return HtmlTemplate;
			// Each guard returns the template unchanged, so a caller always gets HTML back, never
			// null from here. A null HtmlTemplate is not covered, because Length is read before
			// these checks.
			if (ReportLibrary == null) return HtmlTemplate;
			if (ResultSet == null) return HtmlTemplate;
			// An empty result set would produce no rows for any marker, so the scan is skipped
			// entirely.
			if (ResultSet.Count == 0) return HtmlTemplate;

			// find the next marker until they are all done
			while (GetNextSubcategoryMarker(HtmlTemplate, iMarkerStart, out iMarkerStart, out iMarkerFinish, out sMarkerValue))
			{
				// the matched value in the markup must match a subcategory id
				xmlNodeListSubcategory = ReportLibrary.SelectNodes(@"//Answer[Subcategory='" + sMarkerValue + @"']");

				// get the subcategory header markup with this subcategory name and best practice
				string strSubcategoryHeader;
				// A subcategory with no Answer nodes in the library gets no header, so its marker
				// is left untouched in the output.
				if (xmlNodeListSubcategory.Count > 0)
				{
					strSubcategoryHeader = BuildSubcategoryHeader(ReportLibrary, sMarkerValue, LanguageID);
				}
				else
				{
					strSubcategoryHeader = "";
				}

				// get the subcategory name
				sSubcategoryName = GetSubcategoryName(ReportLibrary, sMarkerValue, LanguageID);

				// An empty header means no table is built at all, even if the result set holds
				// answers for this subcategory.
				if (strSubcategoryHeader != "")
				{
					string strSubcategoryResponseRows = "";
					// get the data for each of these values
					foreach (XmlNode nodeAnswer in xmlNodeListSubcategory)
					{
						// get the value from the xml document
						sAnswerID = nodeAnswer.SelectSingleNode("ID").InnerText;

						// find out if the result set contains this key
						// the result set from the query only includes tests that tested true
						// there could be tests that tested false in the Answer list in the data
						// by only including the ones from the result set we won't
						// be incluing markup for the false tests
						if (ResultSet.TryGetValue(sAnswerID, out bAnswerResult))
						{
							// build the markup for this row
							string strAnswerResponseRow = BuildAnswerRow(ReportLibrary, nodeAnswer, bAnswerResult, sSubcategoryName, LanguageID);
							// add it to the row result set
							if (strAnswerResponseRow != "")
							{
								// Rows are appended in the document order of the Answer nodes, not
								// in the order of the result set.
								strSubcategoryResponseRows += strAnswerResponseRow;
							}
						}
					} // for each answer

					// only replace the markup if there are response rows
					if (strSubcategoryResponseRows != "")
					{
						// insert the new markup into the report template - replace the markup
						sSubcategoryHtml = strSubcategoryHeader + strSubcategoryResponseRows + sTableClose;
						// The marker span runs from iMarkerStart up to, but not including,
						// iMarkerFinish, which GetNextMarker has already moved past the closing
						// "-->". Removing it first and then inserting at the same index swaps the
						// whole marker for the table without a second search.
						HtmlTemplate = HtmlTemplate.Remove(iMarkerStart, iMarkerFinish - iMarkerStart);
						HtmlTemplate = HtmlTemplate.Insert(iMarkerStart, sSubcategoryHtml);
					}

				} // if strSubcategoryHeader != ""

				// iterate to next marker
				iMarkerStart = iMarkerStart + 1;

			} // while marker exists

			return HtmlTemplate;
		} // AddSubcategoryTables


		/// <summary>
		/// Fill the answer row template with the correct values and return it
		/// as a html string
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="Answer">The XmlNode for this answer</param>
		/// <param name="AnswerResult">True if this answer tested true, else false</param>
		/// <param name="SubcategoryName">The localized string describing the value of the test</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns></returns>
		protected string BuildAnswerRow(XmlDocument ReportLibrary, XmlNode Answer, bool AnswerResult, string SubcategoryName, string LanguageID)
		{
			// row html
			string strAnswerRow = @"<tr> <td  class=""datacellhed2"" width=""20%""> <p></p></td>" +
				@"<td  class=""datacellhed2"" width=""40%""> <p><!--Finding Title--></p></td> " +
				@"<td class=""datacellhed2"" width=""40%""> <p><!--Recom Title--></p></td></tr> " +
				@"<tr> <td class=""datacellhed3"" width=""20%""> <p><!--Subcategory Name--></p></td> " +
				@"<td class=""datacell"" width=""40%""> <p><!--Answer Finding--></p></td> " +
				@"<td class=""datacell"" width=""40%""> <p><!--Answer Recommendation--></p></td></tr>";

			// marker text copied from html so this will find it again
			string mSubcategory = "<!--Subcategory Name-->";
			string mAnswerFinding = "<!--Answer Finding-->";
			string mAnswerRecommendation = "<!--Answer Recommendation-->";
			string mFindingTitle = "<!--Finding Title-->";
			string mRecomTitle = "<!--Recom Title-->";

			// variables to fill the row
			string sAnswerMessageID = ""; // value of the true or false message field
			string sAnswerMessageText = ""; // message text to replace mAnswerFinding
			string sAnswerRecommendationID = ""; // value of the true or false message field
			string sAnswerRecommendationText = ""; // message text to replace mAnswerRecommendation

			// validate input
			if (ReportLibrary == null) return "";
			// An empty subcategory name means GetSubcategoryName found nothing, so the row would
			// have no label; the row is dropped instead.
			if (SubcategoryName == "") return "";

			// temp variables for using the xpath methods without null reference exceptions
			XmlNode tempXmlNode;

			// get the values from the xml
			try
			{
				// which message text field to use - False or True
				if (AnswerResult)
				{
					// Which message is shown depends on the result value stored for the answer,
					// not on whether it is present: a key present with false still picks
					// FindFalse.
					sAnswerMessageID = Answer.SelectSingleNode(@"FindTrue").InnerText;
				}
				else
				{
					sAnswerMessageID = Answer.SelectSingleNode(@"FindFalse").InnerText;
				}
				// get the message item at the correct language
				tempXmlNode = ReportLibrary.SelectSingleNode(@"//Message[ID='" + sAnswerMessageID + @"']");
				// A missing message or missing language text makes the whole row empty, and the
				// caller then drops it. There is no fallback to English here, unlike the name
				// lookups further down.
				if (tempXmlNode == null) return "";
				tempXmlNode = tempXmlNode.SelectSingleNode(@"Text/" + LanguageID);
				sAnswerMessageText = tempXmlNode.InnerText;
			}
			catch (Exception)
			{
				// A missing FindTrue/FindFalse child throws on InnerText; the catch turns that
				// into an empty row rather than failing the whole report.
				return "";
			}

			// get the values from the xml
			try
			{
				// which recommendation text field to use - False or True
				if (AnswerResult)
				{
					sAnswerRecommendationID = Answer.SelectSingleNode(@"RecTrue").InnerText;
				}
				else
				{
					sAnswerRecommendationID = Answer.SelectSingleNode(@"RecFalse").InnerText;
				}

				// get the message item at the correct language
				tempXmlNode = ReportLibrary.SelectSingleNode(@"//Message[ID='" + sAnswerRecommendationID + @"']");
				// Same rule as for the finding: a missing recommendation message drops the whole
				// row, even though the finding text was found.
				if (tempXmlNode == null) return "";
				tempXmlNode = tempXmlNode.SelectSingleNode(@"Text/" + LanguageID);
				sAnswerRecommendationText = tempXmlNode.InnerText;
			}
			catch (Exception)
			{
				return "";
			}

			// Get the localized labels
			var sFindingTitle = GetLabel(ReportLibrary, "L1001", LanguageID);
			var sRecomTitle = GetLabel(ReportLibrary, "L1002", LanguageID);

			// fill the row with the data items
			strAnswerRow = strAnswerRow.Replace(mSubcategory, SubcategoryName);
			// Replace changes every occurrence, but each marker appears once in the row template.
			// Filling data before titles matters only if a localized text itself contains one of
			// the title markers.
			strAnswerRow = strAnswerRow.Replace(mAnswerFinding, sAnswerMessageText);
			strAnswerRow = strAnswerRow.Replace(mAnswerRecommendation, sAnswerRecommendationText);
			strAnswerRow = strAnswerRow.Replace(mFindingTitle, sFindingTitle);
			strAnswerRow = strAnswerRow.Replace(mRecomTitle, sRecomTitle);

			return strAnswerRow;
		} // BuildAnswerRow


		/// <summary>
		/// Finds the next subcategory marker in the search string
		/// </summary>
		/// <param name="HtmlTemplate">text to search</param>
		/// <param name="SearchOffset">start index for searching</param>
		/// <param name="MarkerStart">the first index of the start of the next marker</param>
		/// <param name="MarkerFinish">the last index of the end of the next marker</param>
		/// <param name="SubcategoryID">the value contained in the marker</param>
		/// <returns></returns>
		protected bool GetNextSubcategoryMarker(string HtmlTemplate, int SearchOffset, 
			out int MarkerStart, out int MarkerFinish, out string SubcategoryID)
		{
			string sOpenMarker = @"<!--Subcategory Table ";
			string sCloseMarker = @"-->";
			// The value between "<!--Subcategory Table " and "-->" is used as the subcategory ID,
			// so the template must have exactly one space before the ID and none after it.
			return GetNextMarker(HtmlTemplate, SearchOffset, sOpenMarker, sCloseMarker, out MarkerStart, out MarkerFinish, out SubcategoryID);
		} // GetNextSubcategoryMarker


		/// <summary>
		/// Return the html markup for the table header of each subcategory answer table
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="SubcategoryID">The subcategory id to find data for</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns></returns>
		protected string BuildSubcategoryHeader(XmlDocument ReportLibrary, string SubcategoryID, string LanguageID)
		{
			string strHeader = @"<table class=""datatable"">" +
				@"<tr>" +
				@"<td  class=""datacellhed2"" width=""20%""> <p><!--Subcategory Title--></p></td> " +
				@"<td class=""datacellhed2"" colspan=""2"" width=""80%""><p><!--Best Practices Title--></p></td>" +
				@"</tr> " +
				@"<tr> <td  class=""datacellhed3"" width=""20%""> <p><!--Subcategory Name--></p></td> " +
				@"<td class=""datacell"" colspan=""2"" width=""80%""><p><!--Subcategory Best Practices--></p></td>" +
				@"</tr>" +
				@"</table> " +
				@"<table class=""datatable"">";
			string mSubcategoryName = "<!--Subcategory Name-->";
			string mSubcategoryBestPractice = "<!--Subcategory Best Practices-->";
			string mSubcategoryTitle = "<!--Subcategory Title-->";
			string mBestPracticesTitle = "<!--Best Practices Title-->";
			string sSubcategoryName = "";
			string sSubcategoryBestPractice = "";

			if (ReportLibrary == null) return "";
			if (SubcategoryID.Length == 0) return "";

			sSubcategoryName = GetSubcategoryName(ReportLibrary, SubcategoryID, LanguageID);
			// Without a localized or English name the header is empty, which in
			// AddSubcategoryTables suppresses the whole table for that marker.
			if (sSubcategoryName == "") return "";
			// GetBestPractice can return null when no text is found; String.Replace with a null
			// value removes the marker, so the cell is left empty.
			sSubcategoryBestPractice = GetBestPractice(ReportLibrary, SubcategoryID, LanguageID);

			// Get the localized labels
			var sSubcategoryTitle = GetLabel(ReportLibrary, "L1003", LanguageID);
			var sBestPracticesTitle = GetLabel(ReportLibrary, "L1004", LanguageID);

			// replace the header markers
			strHeader = strHeader.Replace(mSubcategoryName, sSubcategoryName);
			strHeader = strHeader.Replace(mSubcategoryBestPractice, sSubcategoryBestPractice);
			strHeader = strHeader.Replace(mSubcategoryTitle, sSubcategoryTitle );
			strHeader = strHeader.Replace(mBestPracticesTitle, sBestPracticesTitle );

			return strHeader;
		} // BuildSubcategoryHeader

		#endregion

		#region "Functions to add question response tables"

		/// <summary>
		/// Add all question response tables markup to the report HTML for every 
		/// question and response
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="HtmlTemplate">The template html of the report</param>
		/// <param name="ResultSet">Dictionary with QuestionID as the key, and an ArrayList of all 
		/// the responses to the question</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns></returns>

		public string AddQuestionResponseTables(XmlDocument ReportLibrary, string HtmlTemplate, 
			Dictionary<string, ArrayList> ResultSet, string LanguageID)
		{
			// static search pattern
			string sMarker = "<!--Question Response Table-->";

			// query parts
			XmlNodeList nodeListQuestion;
			string sQuestionID;
			ArrayList arrayAnswers;

			// row of html being built for replacing the table markup
			string strQuestionResponseRows = "";


			// validate input
			if (HtmlTemplate.Length == 0) return HtmlTemplate;
			if (ReportLibrary == null) return HtmlTemplate;
			if (ResultSet == null) return HtmlTemplate;
			if (ResultSet.Count == 0) return HtmlTemplate;

			// query parts
			nodeListQuestion = ReportLibrary.SelectNodes(@"root/Question");

			// need to append the markup into the strQuestionResponseRows string for
			// each of the questions that need to be displayed
			string strResponseRows;
			foreach (XmlNode nodeQuestion in nodeListQuestion)
			{
				// get the ID of this question
				try
				{
					sQuestionID = nodeQuestion.SelectSingleNode(@"ID").InnerText;
				}
				catch (Exception)
				{
					// A question with no ID child is treated as having no responses and is
					// skipped.
					sQuestionID = "";
				}

				// get the value in the result set for this question id - in an ArrayList
				if (sQuestionID.Length > 0 && ResultSet.TryGetValue(sQuestionID, out arrayAnswers))
				{
					// build the row of html for all the answers, include the question in the row
					strResponseRows = BuildQuestionResponseRow(ReportLibrary, nodeQuestion, arrayAnswers, LanguageID);

					// add it to the total
					if (strResponseRows != "")
					{
						strQuestionResponseRows += strResponseRows;
					}
				}
				else
				{
					// if the query result set does not contain responses for this question we
					// don't want to create any html markup for it
				}

			} // for each question

			// insert the new markup into the report template - replace the markup
			if (strQuestionResponseRows != "")
			{
				// Every occurrence of the single marker gets the same combined rows for all
				// questions. Questions come in the library's root/Question order, not the order of
				// the result set.
				HtmlTemplate = HtmlTemplate.Replace(sMarker, strQuestionResponseRows);
			}

			return HtmlTemplate;
		} // AddQuestionResponseTables


		/// <summary>
		/// Return html string with markup populated for Question and answers
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="Question">XmlNode containing question information</param>
		/// <param name="AnswerSet">ArrayList of possible Answers to this question</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns></returns>
		protected string BuildQuestionResponseRow(XmlDocument ReportLibrary, XmlNode Question, 
			ArrayList AnswerSet, string LanguageID)
		{
			// row of html table markup
			string strQuestionRow = @"<tr style=""page-break-inside: avoid;""> " + 
				@"<td class=""datacell"">" +
				@"<!--Question-->" + 
				@"</td> " + 
				@"<td class=""datacell"">" +
				@"<!--Answer-->" + 
				@"</td> " +
				@"</tr>";

			// markers to replace
			string mQuestion = "<!--Question-->";
			string mAnswer = "<!--Answer-->";
			string sEmptyParagraph = "<p></p>";
			string sParagraphOpen = "<p>";
			string sParagraphClose = "</p>";

			// data
			string sQuestionText = "";
			string sAnswers = "";

			// validate input
			if (ReportLibrary == null) return "";
			if (Question == null) return "";
			// An empty list gives no row, so a question appears only if it has at least one
			// response.
			if (AnswerSet.Count == 0) return "";

			// get the values from the xml
			try
			{
				// get the item at the correct language
				XmlNode tempXmlNode = Question.SelectSingleNode(@"Text/" + LanguageID);
				sQuestionText = tempXmlNode.InnerText;
			}
			catch (Exception)
			{
				// A question with no text in the requested language is skipped altogether; there
				// is no English fallback here.
				return "";
			}

			// get the list of answers and add each of them to the string result
			foreach (string sAnswerData in AnswerSet)
			{
				sAnswers += sParagraphOpen + sAnswerData + sParagraphClose + sEmptyParagraph;
			}

			// replace the mask values in html template with actual data to be returned
			strQuestionRow = strQuestionRow.Replace(mQuestion, sQuestionText);
			strQuestionRow = strQuestionRow.Replace(mAnswer, sAnswers);

			return strQuestionRow;
		} // BuildQuestionResponseRow

		#endregion

		#region "Functions to fill Score Card graphics"

		/// <summary>
		/// Fill the overview score card in the html template with the 
		/// appropriate graphics based on the values in the dictionary
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="HtmlTemplate">Report HTML input text</param>
		/// <param name="ResultSet">Dictionary with key = subcatgory id and value = red, yellow, green</param>
		/// <returns>Report HTML Output</returns>

		public string FillScoreCard(XmlDocument ReportLibrary, string HtmlTemplate, 
			Dictionary<string, string> ResultSet)
		{
			// Subcategory dots go in first. All three levels share the "<!--Score Dot " prefix, so
			// the IDs of subcategories, categories and areas must not overlap, or one level fills
			// the other's markers.
			HtmlTemplate = FillSubcategoryScores(ReportLibrary, HtmlTemplate, ResultSet);
			HtmlTemplate = FillCategoryScores(ReportLibrary, HtmlTemplate, ResultSet);
			HtmlTemplate = FillAreaScores(ReportLibrary, HtmlTemplate, ResultSet);

			return HtmlTemplate;
		} // FillScoreCard


		/// <summary>
		/// Takes the input string and fills the score card graphics for subcategory,
		/// return a string result with this info included.
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="HtmlTemplate">Report HTML input text</param>
		/// <param name="ResultSet">Dictionary with key = subcatgory id and value = red, yellow, green</param>
		/// <returns></returns>
		protected string FillSubcategoryScores(XmlDocument ReportLibrary, string HtmlTemplate, 
			Dictionary<string, string> ResultSet)
		{
			string sOpenMarker = @"<!--Score Dot ";
			string sCloseMarker = @"-->";

			string sMarker;
			string sMarkerValue;

			// for each of the subcategories in the result set
			foreach (KeyValuePair<string,string> pair in ResultSet)
			{
				sMarker = sOpenMarker + pair.Key.Trim() + sCloseMarker;
				sMarkerValue = "";
				// Colour matching ignores case. Any other value leaves the marker in place here,
				// but it still counts as red in the category and area averages.
				if (pair.Value.ToLower() == "red")
				{
					sMarkerValue = DotRed;
				}
				else if (pair.Value.ToLower() == "yellow")
				{
					sMarkerValue = DotYellow;
				}
				else if (pair.Value.ToLower() == "green")
				{
					sMarkerValue = DotGreen;
				}

				// only replace if there is a valid replacement string
				if (sMarkerValue.Length > 0)
				{
					HtmlTemplate = HtmlTemplate.Replace(sMarker, sMarkerValue);
				}
			} // foreach keyvalue pair

			return HtmlTemplate;
		} // FillSubcategoryScores



		/// <summary>
		/// Takes the input string and fills the score card graphics for category,
		/// return a string result with this info included.
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="HtmlTemplate">Report HTML input text</param>
		/// <param name="ResultSet">Dictionary with key = subcatgory id and value = red, yellow, green</param>
		/// <returns></returns>
		protected string FillCategoryScores(XmlDocument ReportLibrary, string HtmlTemplate, 
			Dictionary<string, string> ResultSet)
		{
			// search pattern
			string sOpenMarker = @"<!--Score Dot ";
			string sCloseMarker = @"-->";

			// output values
			string sMarker;
			string sMarkerValue;

			// category and score total
			Dictionary<string, int> dictionaryCategoryTotal = new Dictionary<string, int>();
			Dictionary<string, double> dictionaryCategoryScore = new Dictionary<string, double>();
			string category;

			int score;
			int iTotal;
			double dScore;

			// for each of the subcategories in the result set
			foreach (KeyValuePair<string, string> pair in ResultSet)
			{
				// A subcategory with no ScoreRelationship gives an empty category and is left out
				// of every average.
				category = GetCategoryBySubcategory(ReportLibrary, pair.Key);

				if (category.Length > 0)
				{
					// create or increment row in dictionaries for category
					if (!dictionaryCategoryTotal.ContainsKey(category))
					{
						dictionaryCategoryTotal.Add(category, 0);
						dictionaryCategoryScore.Add(category, 0);
					}
					// get the score value for this subcategory
					if (pair.Value.ToLower() == "green")
					{
						// Scores are green 3, yellow 2, anything else 1. The average of these
						// picks the dot: 3 only when all are green, at least 2 for yellow. For
						// example green, green, red gives 7 / 3 = 2.33, which is yellow.
						score = 3;
					}
					else if (pair.Value.ToLower() == "yellow")
					{
						score = 2;
					}
					else
					{
						score = 1;
					}

					// increment total
					if (dictionaryCategoryTotal.TryGetValue(category, out iTotal))
					{
						// An int in a Dictionary cannot be updated through TryGetValue, so the
						// entry is removed and added again with the new total.
						dictionaryCategoryTotal.Remove(category);
						dictionaryCategoryTotal.Add(category, iTotal + 1);
					}

					// update score
					if (dictionaryCategoryScore.TryGetValue(category, out dScore))
					{
						dictionaryCategoryScore.Remove(category);
						dictionaryCategoryScore.Add(category, dScore + score);
					}

				}// if category length > 0

			} // for each of the subcategories in the result set

			// only record this value after all values have been counted
			foreach (KeyValuePair<string, int> pair in dictionaryCategoryTotal)
			{
				category = pair.Key;
				if (dictionaryCategoryScore.TryGetValue(category, out dScore))
				{
					iTotal = pair.Value;

					// take average
					var average = dScore / iTotal;

					// Category IDs are not trimmed, unlike the subcategory keys in
					// FillSubcategoryScores, so the marker must match the library text exactly.
					sMarker = sOpenMarker + category + sCloseMarker;
					sMarkerValue = "";

					// determine average score calculation
					if (average >= 3)
					{
						sMarkerValue = DotGreen;
					}
					else if (average >= 2)
					{
						sMarkerValue = DotYellow;
					}
					else // < 2
					{
						sMarkerValue = DotRed;
					}

					HtmlTemplate = HtmlTemplate.Replace(sMarker, sMarkerValue);
				} // if get value

			} // for each in category total

			return HtmlTemplate;
		} // FillCategoryScores


		/// <summary>
		/// Takes the input string and fills the score card graphics for area,
		/// return a string result with this info included.
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="HtmlTemplate">Report HTML input text</param>
		/// <param name="ResultSet">Dictionary with key = subcatgory id and value = red, yellow, green</param>
		/// <returns></returns>
		protected string FillAreaScores(XmlDocument ReportLibrary, string HtmlTemplate, 
			Dictionary<string, string> ResultSet)
		{

			// input values
			string sOpenMarker = @"<!--Score Dot ";
			string sCloseMarker = @"-->";

			// output
			string sMarker;
			string sMarkerValue;

			// query objects
			Dictionary<string, int> dictionaryAreaTotal = new Dictionary<string, int>();
			Dictionary<string, double> dictionaryAreaScore = new Dictionary<string, double>();
			string area;

			int score;
			int iTotal;
			double dScore;

			// for each of the subcategories in the result set
			foreach (KeyValuePair<string, string> pair in ResultSet)
			{
				// Same averaging as FillCategoryScores, but grouped by the Area of the
				// ScoreRelationship.
				area = GetAreaBySubcategory(ReportLibrary, pair.Key);

				if (area.Length > 0)
				{
					// create or increment row in dictionaries for area
					if (!dictionaryAreaTotal.ContainsKey(area))
					{
						dictionaryAreaTotal.Add(area, 0);
						dictionaryAreaScore.Add(area, 0);
					}

					// get the score value for this subcategory
					if (pair.Value.ToLower() == "green")
					{
						score = 3;
					}
					else if (pair.Value.ToLower() == "yellow")
					{
						score = 2;
					}
					else
					{
						score = 1;
					}

					// increment total
					if (dictionaryAreaTotal.TryGetValue(area, out iTotal))
					{
						dictionaryAreaTotal.Remove(area);
						dictionaryAreaTotal.Add(area, iTotal + 1);
					}

					// update score
					if (dictionaryAreaScore.TryGetValue(area, out dScore))
					{
						dictionaryAreaScore.Remove(area);
						dictionaryAreaScore.Add(area, dScore + score);
					}

				} // if area length > 0

			} // for each of the subcategories returned from the map

			// only record this value after all values have been counted
			foreach (KeyValuePair<string, int> pair in dictionaryAreaTotal)
			{
				area = pair.Key;
				if (dictionaryAreaScore.TryGetValue(area, out dScore))
				{
					iTotal = pair.Value;

					// take average
					var average = dScore / iTotal;

					sMarker = sOpenMarker + area + sCloseMarker;
					sMarkerValue = "";

					// determine average score calculation
					if (average >= 3)
					{
						sMarkerValue = DotGreen;
					}
					else if (average >= 2)
					{
						sMarkerValue = DotYellow;
					}
					else // < 2
					{
						sMarkerValue = DotRed;
					}

					HtmlTemplate = HtmlTemplate.Replace(sMarker, sMarkerValue);
				} // if get value

			} // for each in area total

			// return the input string
			return HtmlTemplate;
		} // FillAreaScores


		#endregion

		#region "Functions to add Prioritized Task List tables"

		/// <summary>
		/// Fill Subcategory marked list of best practices, three sections that should contain the list top 5
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="HtmlTemplate">Report HTML</param>
		/// <param name="HighPriority">ArrayList of subcategory Id's</param>
		/// <param name="MedPriority">ArrayList of subcategory Id's</param>
		/// <param name="LowPriority">ArrayList of subcategory Id's</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns>Report HTML</returns>
		public string AddPrioritizedTaskList(XmlDocument ReportLibrary, 
			string HtmlTemplate,
			ArrayList HighPriority,
			ArrayList MedPriority,
			ArrayList LowPriority,
			string LanguageID)
		{
			string sHighPriorityMarker = @"<!--High Priority Tasks-->";
			string sMedPriorityMarker = @"<!--Medium Priority Tasks-->";
			string sLowPriorityMarker = @"<!--Low Priority Tasks-->";

			string sHighPriorityListMarker = @"<!--High Priority List-->";
			string sMedPriorityListMarker = @"<!--Medium Priority List-->";
			string sLowPriorityListMarker = @"<!--Low Priority List-->";

			string sSubcategoryID;
			string sTaskRow;
			string sTaskList;

			var markupResult = "";
			var markupResultList = "";

			int i;
			int len;

			// HighPriority is read before any check, so a null list throws; MedPriority and
			// LowPriority are not checked for null either. An empty list fills its own two
			// markers with empty strings and does not stop the other lists.
			var resultCount = HighPriority.Count;

			// first 5 tasks in first table
			len = 5;
			if (resultCount < len) len = resultCount;
			for (i = 0; i < len; i++)
			{
				// build the task row for this subcategory
				sSubcategoryID = (string)HighPriority[i];
				sTaskRow = BuildSubcategoryTaskRow(ReportLibrary, sSubcategoryID, LanguageID);
				// BuildSubcategoryTaskRow never returns an empty string, so this check always
				// passes, even when every lookup failed and the row holds only labels.
				if (sTaskRow.Length > 0)
				{
					markupResult = markupResult + sTaskRow;
				}

				// build the list line for this subcategory
				sTaskList = BuildSubcategoryList(ReportLibrary, sSubcategoryID, LanguageID);
				if (sTaskList.Length > 0)
				{
					markupResultList = markupResultList + sTaskList;
				}
			} // for high 5

			HtmlTemplate = HtmlTemplate.Replace(sHighPriorityMarker, markupResult);
			HtmlTemplate = HtmlTemplate.Replace(sHighPriorityListMarker, markupResultList);

			// Buffers are reset so each priority section holds only its own entries.
			markupResult = "";
			markupResultList = "";

			resultCount = MedPriority.Count;

			// first 5 tasks in second table
			len = 5;
			if (resultCount < len) len = resultCount;
			for (i = 0; i < len; i++)
			{
				// build the task row for this subcategory
				sSubcategoryID = (string)MedPriority[i];
				sTaskRow = BuildSubcategoryTaskRow(ReportLibrary, sSubcategoryID, LanguageID);
				if (sTaskRow.Length > 0)
				{
					markupResult = markupResult + sTaskRow;
				}

				// build the list line for this subcategory
				sTaskList = BuildSubcategoryList(ReportLibrary, sSubcategoryID, LanguageID);
				if (sTaskList.Length > 0)
				{
					markupResultList = markupResultList + sTaskList;
				}
			} // for med 5

			HtmlTemplate = HtmlTemplate.Replace(sMedPriorityMarker, markupResult);
			HtmlTemplate = HtmlTemplate.Replace(sMedPriorityListMarker, markupResultList);

			markupResult = "";
			markupResultList = "";

			resultCount = LowPriority.Count;

			// first 5 tasks in last table
			len = 5;
			if (resultCount < len) len = resultCount;
			for (i = 0; i < len; i++)
			{
				// build the task row for this subcategory
				sSubcategoryID = (string)LowPriority[i];
				sTaskRow = BuildSubcategoryTaskRow(ReportLibrary, sSubcategoryID, LanguageID);
				if (sTaskRow.Length > 0)
				{
					markupResult = markupResult + sTaskRow;
				}

				// build the list line for this subcategory
				sTaskList = BuildSubcategoryList(ReportLibrary, sSubcategoryID, LanguageID);
				if (sTaskList.Length > 0)
				{
					markupResultList = markupResultList + sTaskList;
				}
			} // for low 5

			HtmlTemplate = HtmlTemplate.Replace(sLowPriorityMarker, markupResult);
			HtmlTemplate = HtmlTemplate.Replace(sLowPriorityListMarker, markupResultList);

			return HtmlTemplate;
		} // AddPrioritizedTaskList

		/// <summary>
		/// Fill the answer marked list of best practices, three sections that should contain the list top 5
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="HtmlTemplate">Report HTML</param>
		/// <param name="Answers">ArrayList of answer Id's</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns>Report HTML</returns>

		public string AddPrioritizedTaskList(XmlDocument ReportLibrary, 
			string HtmlTemplate,
			ArrayList Answers,
			string LanguageID)
		{
			string sHighPriorityMarker = @"<!--High Priority Tasks-->";
			string sMedPriorityMarker = @"<!--Medium Priority Tasks-->";
			string sLowPriorityMarker = @"<!--Low Priority Tasks-->";

			string sAnswerID;
			string strTaskRow;

			string markupResult = "";

			// This overload takes one list ordered by priority and splits it into three sections
			// by position: 0–4 high, 5–9 medium, 10–14 low. With 7 answers, high gets 5, medium
			// gets 2 and low is empty. Entries from the 16th on are never shown.
			var resultCount = Answers.Count;

			// if no results just return the original text
			if (resultCount <= 0) return HtmlTemplate;


			// first 5 tasks in first table
			var len = 5;
			if (resultCount < len) len = resultCount;
			for (var i = 0; i < len; i++)
			{
				sAnswerID = (string)Answers[i];
				strTaskRow = BuildTaskRow(ReportLibrary, sAnswerID, LanguageID);
				if (strTaskRow.Length > 0)
				{
					markupResult = markupResult + strTaskRow;
				}
			} // for high 5

			HtmlTemplate = HtmlTemplate.Replace(sHighPriorityMarker, markupResult);
			markupResult = "";

			// second 5 tasks in second table
			len = 10;
			if (resultCount < len) len = resultCount;
			// When fewer than six answers exist, len is at most 5 and this loop does not run, so
			// the medium marker is replaced with an empty string.
			for (var i = 5; i < len; i++)
			{
				sAnswerID = (string)Answers[i];
				strTaskRow = BuildTaskRow(ReportLibrary, sAnswerID, LanguageID);
				if (strTaskRow.Length > 0)
				{
					markupResult = markupResult + strTaskRow;
				}
			} // for med 5


			HtmlTemplate = HtmlTemplate.Replace(sMedPriorityMarker, markupResult);
			markupResult = "";

			// try to get 5 more tasks in the last table
			len = 15;
			if (resultCount < len) len = resultCount;
			for (var i = 10; i < len; i++)
			{
				sAnswerID = (string)Answers[i];
				strTaskRow = BuildTaskRow(ReportLibrary, sAnswerID, LanguageID);
				if (strTaskRow.Length > 0)
				{
					markupResult = markupResult + strTaskRow;
				}
			} // for low 5

			HtmlTemplate = HtmlTemplate.Replace(sLowPriorityMarker, markupResult);

			return HtmlTemplate;
		} // AddPrioritizedTaskList



		/// <summary>
		/// Get the strings required for building the summary list of tasks by subcategory
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="SubcategoryID">Subcategory Id</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns></returns>
		/// 
		protected string BuildSubcategoryList(XmlDocument ReportLibrary, 
			string SubcategoryID, 
			string LanguageID)
		{
			const string strMarkup = @"<p>{0}</p>";
			var subcategory = GetSubcategoryName(ReportLibrary, SubcategoryID, LanguageID);
			// An unknown subcategory still gives "<p></p>", since GetSubcategoryName returns an
			// empty string instead of failing.
			return string.Format(strMarkup, subcategory);
		}

		/// <summary>
		/// Prioritized Task by subcategory
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="SubcategoryID">The subcategory id</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns></returns>
		protected string BuildSubcategoryTaskRow(XmlDocument ReportLibrary, string SubcategoryID, string LanguageID)
		{
			string strTaskRow = @"<tr> <td class=""datacell"" padding-right=""5px"" width=""33%""> <p><!--Area Title-->: <!--Area--></p> <p>" +
				@"<!--Category Title-->: <!--Category--></p> <p><!--Subcategory Title-->: <!--Subcategory--></p> </td> " +
				@"<td class=""datacell"" width=""66%""><!--Task--><p> </p></td> </tr>";
			string mArea = "<!--Area-->";
			string mCategory = "<!--Category-->";
			string mSubcategory = "<!--Subcategory-->";
			string mTask = "<!--Task-->";
			string mAreaTitle = "<!--Area Title-->";
			string mCategoryTitle = "<!--Category Title-->";
			string mSubcategoryTitle = "<!--Subcategory Title-->";

			string sSubcategoryName;
			string sArea;
			string sAreaName;
			string sCategory;
			string sCategoryName;
			string sRecommendation;

			sSubcategoryName = GetSubcategoryName(ReportLibrary, SubcategoryID, LanguageID);

			sArea = GetAreaBySubcategory(ReportLibrary, SubcategoryID);
			sAreaName = GetAreaName(ReportLibrary, sArea, LanguageID);
			sCategory = GetCategoryBySubcategory(ReportLibrary, SubcategoryID);
			sCategoryName = GetCategoryName(ReportLibrary, sCategory, LanguageID);

			// The RecTrue recommendation is preferred; RecFalse is used only when the RecTrue
			// lookup gives empty text.
			sRecommendation = GetSubcategoryRecommendation(ReportLibrary, SubcategoryID, true, LanguageID);
			if (sRecommendation.Length == 0)
			{
				sRecommendation = GetSubcategoryRecommendation(ReportLibrary, SubcategoryID, false, LanguageID);
			}

			// get labels
			var sAreaTitle = GetLabel(ReportLibrary, "L1007", LanguageID);
			var sCategoryTitle = GetLabel(ReportLibrary, "L1005", LanguageID);
			var sSubcategoryTitle = GetLabel(ReportLibrary, "L1003", LanguageID);

			// replace markers in row
			strTaskRow = strTaskRow.Replace(mArea, sAreaName);
			strTaskRow = strTaskRow.Replace(mCategory, sCategoryName);
			strTaskRow = strTaskRow.Replace(mSubcategory, sSubcategoryName);
			strTaskRow = strTaskRow.Replace(mTask, sRecommendation);
			strTaskRow = strTaskRow.Replace(mAreaTitle, sAreaTitle);
			strTaskRow = strTaskRow.Replace(mCategoryTitle, sCategoryTitle);
			strTaskRow = strTaskRow.Replace(mSubcategoryTitle, sSubcategoryTitle);

			return strTaskRow;
		} // BuildSubcategoryTaskRow


		/// <summary>
		/// Prioritized Task
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="AnswerID">AnswerID</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns></returns>
		protected string BuildTaskRow(XmlDocument ReportLibrary, string AnswerID, string LanguageID)
		{
			string strTaskRow = @"<tr> <td class=""datacell"" padding-right=""5px"" width=""33%""> <p><!--Area Title-->: <!--Area--></p> <p>" +
				@"<!--Category Title-->: <!--Category--></p> <p><!--Subcategory Title-->: <!--Subcategory--></p> </td> " +
				@"<td class=""datacell"" width=""66%""><!--Task--><p> </p></td> </tr>";
			string mArea = "<!--Area-->";
			string mCategory = "<!--Category-->";
			string mSubcategory = "<!--Subcategory-->";
			string mTask = "<!--Task-->";
			string mAreaTitle = "<!--Area Title-->";
			string mCategoryTitle = "<!--Category Title-->";
			string mSubcategoryTitle = "<!--Subcategory Title-->";

			string sSubcategory;
			string sSubcategoryName;
			string sArea;
			string sAreaName;
			string sCategory;
			string sCategoryName;
			string sRecommendation;

			// may not have a subcategory id - different query
			sSubcategory = GetAnswerSubcategory(ReportLibrary, AnswerID, LanguageID);
			sSubcategoryName = GetSubcategoryName(ReportLibrary, sSubcategory, LanguageID);

			sArea = GetAreaBySubcategory(ReportLibrary, sSubcategory);
			sAreaName = GetAreaName(ReportLibrary, sArea, LanguageID);
			sCategory = GetCategoryBySubcategory(ReportLibrary, sSubcategory);
			sCategoryName = GetCategoryName(ReportLibrary, sCategory, LanguageID);

			// Prefer the RecTrue recommendation, and use RecFalse only when that text is empty.
			sRecommendation = GetAnswerRecommendation(ReportLibrary, AnswerID, true, LanguageID);
			if (sRecommendation.Length == 0)
			{
				sRecommendation = GetAnswerRecommendation(ReportLibrary, AnswerID, false, LanguageID);
			}

			// get labels
			var sAreaTitle = GetLabel(ReportLibrary, "L1007", LanguageID);
			var sCategoryTitle = GetLabel(ReportLibrary, "L1005", LanguageID);
			var sSubcategoryTitle = GetLabel(ReportLibrary, "L1003", LanguageID);

			// replace markers in row
			strTaskRow = strTaskRow.Replace(mArea, sAreaName);
			strTaskRow = strTaskRow.Replace(mCategory, sCategoryName);
			strTaskRow = strTaskRow.Replace(mSubcategory, sSubcategoryName);
			strTaskRow = strTaskRow.Replace(mTask, sRecommendation);
			strTaskRow = strTaskRow.Replace(mAreaTitle, sAreaTitle);
			strTaskRow = strTaskRow.Replace(mCategoryTitle, sCategoryTitle);
			strTaskRow = strTaskRow.Replace(mSubcategoryTitle, sSubcategoryTitle);

			return strTaskRow;
		} // BuildTaskRow

		#endregion

		/// <summary>
		/// Fill Scorecard
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="HtmlTemplate">Report HTML</param>
		/// <param name="Defense">Defense Scores</param>
		/// <param name="Maturity">Maturity Scores</param>
		/// <returns></returns>

		public string FillAreaScoreCard(XmlDocument ReportLibrary, 
			string HtmlTemplate, 
			Dictionary<string, string> Defense, 
			Dictionary<string, string> Maturity)
		{
			string sDefenseMarker = "<!--Risk-Defense ";
			string sMaturityMarker = "<!--Security Maturity ";
			string sCloseMarker = @"-->";

			string sMarker;
			string sMarkerValue;

			foreach (KeyValuePair<string, string> pair in Defense)
			{
				// Keys are trimmed, but values are compared without trimming, so a colour with
				// spaces around it is ignored and the marker stays.
				sMarker = sDefenseMarker + pair.Key.Trim() + sCloseMarker;
				sMarkerValue = "";

				// only care about red,green,yellow
				if (pair.Value.ToLower() == "red")
				{
					sMarkerValue = DotRed;
				}
				else if (pair.Value.ToLower() == "yellow")
				{
					sMarkerValue = DotYellow;
				}
				else if (pair.Value.ToLower() == "green")
				{
					sMarkerValue = DotGreen;
				}

				// only replace if there is a valid replacement string
				if (sMarkerValue.Length > 0)
				{
					HtmlTemplate = HtmlTemplate.Replace(sMarker, sMarkerValue);
				}
			}


			// for each of the maturity scores
			foreach (KeyValuePair<string, string> pair in Maturity)
			{
				sMarker = sMaturityMarker + pair.Key.Trim() + sCloseMarker;
				sMarkerValue = "";
				// only care about red,green,yellow
				if (pair.Value.ToLower() == "red")
				{
					sMarkerValue = DotRed;
				}
				else if (pair.Value.ToLower() == "yellow")
				{
					sMarkerValue = DotYellow;
				}
				else if (pair.Value.ToLower() == "green")
				{
					sMarkerValue = DotGreen;
				}

				// only replace if there is a valid replacement string
				if (sMarkerValue.Length > 0)
				{
					HtmlTemplate = HtmlTemplate.Replace(sMarker, sMarkerValue);
				}
			} // foreach keyvalue pair

			return HtmlTemplate;
		} // FillAreaScoreCard

		#region "Helper Functions"

		/// <summary>
		/// Searches for markup in a string that looks like this:
		/// bookmark <!--marker_open value here stuff %marker_close markup -->
		/// </summary>
		/// <param name="SearchText">Text to search for a marker</param>
		/// <param name="SearchOffset">start offset for searching</param>
		/// <param name="MarkerOpen">Marker to open</param>
		/// <param name="MarkerClose">Marker to close</param>
		/// <param name="MarkerStart">Value of the first index of the marker (- if not found)</param>
		/// <param name="MarkerFinish">Value of the last index of the marker (- if not found)</param>
		/// <param name="MarkerValue">Value contained in the marker (empty if not found)</param>
		/// <returns></returns>
		protected bool GetNextMarker(string SearchText, 
			int SearchOffset, 
			string MarkerOpen, 
			string MarkerClose,
			out int MarkerStart,
			out int MarkerFinish,
			out string MarkerValue)
		{
			// parameter defaults
			MarkerStart = -1;
			MarkerFinish = -1;
			MarkerValue = "";

			// validate input
			if (SearchText == "") return false;
			// Only an offset at or past the end is rejected here; a negative offset makes
			// IndexOf throw.
			if (SearchOffset >= SearchText.Length) return false;

			// find the first occurance of the open marker
			MarkerStart = SearchText.IndexOf(MarkerOpen, SearchOffset);
			if (MarkerStart < 0) return false;

			// find the first occurace of close marker after that
			MarkerFinish = SearchText.IndexOf(MarkerClose, MarkerStart);
			if (MarkerFinish < 0) return false;

			// parse the text in between the markers
			MarkerValue = SearchText.Substring(MarkerStart + MarkerOpen.Length, MarkerFinish - (MarkerStart + MarkerOpen.Length));

			// need to make this a count from the beginning of the string not just
			// a count from the start index
			MarkerFinish = MarkerFinish + MarkerClose.Length;

			return true;
		} // GetNextMarker



		/// <summary>
		/// Returns localized string for subcategory name
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="SubcategoryID">Subcategory ID</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns></returns>
		protected string GetSubcategoryName(XmlDocument ReportLibrary, string SubcategoryID, string LanguageID)
		{
			string result;
			try
			{
				XmlNode tempXmlNode;
				// A missing Subcategory node makes the next line throw; the catch turns that into
				// an empty name.
				tempXmlNode = ReportLibrary.SelectSingleNode(@"//Subcategory[ID='" + SubcategoryID + @"']");
				if (tempXmlNode.SelectSingleNode(@"Text/" + LanguageID) != null)
				{
					result = tempXmlNode.SelectSingleNode(@"Text/" + LanguageID).InnerText;
				}
				else
				{
					// Falls back to English text when the requested language is missing; an empty
					// result means neither exists.
					if (LanguageID != "en" && tempXmlNode.SelectSingleNode("Text/en") != null)
					{
						result = tempXmlNode.SelectSingleNode("Text/en").InnerText;
					}
					else
					{
						result = string.Empty;
					}
				}
			}
			catch (Exception)
			{
				return "";
			}

			return result;

		} // GetSubcategoryName

		/// <summary>
		/// Return subcategory id for answer id
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="AnswerID">AnswerID</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns></returns>
		protected string GetAnswerSubcategory(XmlDocument ReportLibrary, string AnswerID, string LanguageID)
		{
			try
			{
				XmlNode tempXmlNode;
				tempXmlNode = ReportLibrary.SelectSingleNode(@"//Answer[ID='" + AnswerID + @"']");
				// A missing answer or answer without a Subcategory child throws on a null node,
				// which the catch turns into an empty ID.
				tempXmlNode = tempXmlNode.SelectSingleNode(@"Subcategory");
				
				return tempXmlNode.InnerText;
			}
			catch (Exception)
			{
				return "";
			}
		} // GetAnswerSubcategory


		/// <summary>
		/// Get localized string for category id
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="CategoryID">Category ID</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns></returns>
		protected string GetCategoryName(XmlDocument ReportLibrary, string CategoryID, string LanguageID)
		{
			string result;
			try
			{
				XmlNode tempXmlNode;
				tempXmlNode = ReportLibrary.SelectSingleNode(@"//Category[ID='" + CategoryID + @"']");
				if (tempXmlNode.SelectSingleNode(@"Text/" + LanguageID) != null)
				{
					result = tempXmlNode.SelectSingleNode(@"Text/" + LanguageID).InnerText;
				}
				else
				{
					if (LanguageID != "en" && tempXmlNode.SelectSingleNode("Text/en") != null)
					{
						result = tempXmlNode.SelectSingleNode("Text/en").InnerText;
					}
					else
					{
						result = string.Empty;
					}
				}

			}
			catch (Exception)
			{
				return "";
			}

			return result;
		} // GetCategoryName


		/// <summary>
		/// Return category id for subcategory id
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="SubcategoryID">Subcategory ID</param>
		/// <returns></returns>
		protected string GetCategoryBySubcategory(XmlDocument ReportLibrary, string SubcategoryID)
		{
			try
			{
				XmlNode tempXmlNode;
				// Only the first ScoreRelationship for the subcategory counts; a subcategory
				// listed under more than one category is scored only under the first.
				tempXmlNode = ReportLibrary.SelectSingleNode(@"//ScoreRelationship[Subcategory='" + SubcategoryID + @"']");
				tempXmlNode = tempXmlNode.SelectSingleNode(@"Category");
				return tempXmlNode.InnerText;
			}
			catch (Exception)
			{
				return "";
			}
		} // GetCategoryBySubcategory

		/// <summary>
		/// Return area id for subcategory id
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="SubcategoryID">Subcategory ID</param>
		/// <returns></returns>
		protected string GetAreaBySubcategory(XmlDocument ReportLibrary, string SubcategoryID)
		{
			try
			{
				XmlNode tempXmlNode;
				tempXmlNode = ReportLibrary.SelectSingleNode(@"//ScoreRelationship[Subcategory='" + SubcategoryID + @"']");
				tempXmlNode = tempXmlNode.SelectSingleNode(@"Area");
				return tempXmlNode.InnerText;
			}
			catch (Exception)
			{
				return "";
			}
		} // GetAreaBySubcategory

		/// <summary>
		/// Get localized string for area name
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="AreaID">Area ID</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns></returns>
		protected string GetAreaName(XmlDocument ReportLibrary, string AreaID, string LanguageID)
		{
			string result;
			try
			{
				XmlNode tempXmlNode = ReportLibrary.SelectSingleNode(@"//Area[ID='" + AreaID + @"']");
				if (tempXmlNode.SelectSingleNode(@"Text/" + LanguageID) != null)
				{
					result = tempXmlNode.SelectSingleNode(@"Text/" + LanguageID).InnerText;
				}
				else
				{
					if (LanguageID != "en" && tempXmlNode.SelectSingleNode("Text/en") != null)
					{
						result = tempXmlNode.SelectSingleNode("Text/en").InnerText;
					}
					else
					{
						result = string.Empty;
					}
				}

			}
			catch (Exception)
			{
				return "";
			}

			return result;
		} // GetAreaName

		/// <summary>
		/// Return the recommendation for an answer
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="AnswerID">Answer ID</param>
		/// <param name="Value">Value to check</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns></returns>
		protected string GetAnswerRecommendation(XmlDocument ReportLibrary, 
			string AnswerID, 
			bool Value,
			string LanguageID)
		{
			string result;
			try
			{
				// get answer node
				XmlNode tempXmlNode;
				tempXmlNode = ReportLibrary.SelectSingleNode(@"//Answer[ID='" + AnswerID + @"']");
				string sMessageID;
				if (Value)
				{
					sMessageID = tempXmlNode.SelectSingleNode(@"RecTrue").InnerText;
				}
				else
				{
					sMessageID = tempXmlNode.SelectSingleNode(@"RecFalse").InnerText;
				}

				// Load Message
				tempXmlNode = ReportLibrary.SelectSingleNode(@"//Message[ID='" + sMessageID + @"']");
				if (tempXmlNode != null)
				{
					if (tempXmlNode.SelectSingleNode(@"Text/" + LanguageID) != null)
					{
						result = tempXmlNode.SelectSingleNode(@"Text/" + LanguageID).InnerText;
					}
					else
					{
						if (LanguageID != "en" && tempXmlNode.SelectSingleNode("Text/en") != null)
						{
							result = tempXmlNode.SelectSingleNode("Text/en").InnerText;
						}
						else
						{
							result = string.Empty;
						}
					}
				}
				else
				{
					return "";
				}
			}
			catch (Exception)
			{
				return "";
			}

			return result;
		} // GetAnswerRecommendation

		/// <summary>
		/// Get the subcategory recommendation text
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="SubcategoryID">Subcategory ID</param>
		/// <param name="Value">Value to get recommendation for</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns></returns>
		protected string GetSubcategoryRecommendation(XmlDocument ReportLibrary, 
			string SubcategoryID, 
			bool Value,
			string LanguageID)
		{
			try
			{
				XmlNode tempXmlNode;
				XmlNodeList queryAnswer;
				queryAnswer = ReportLibrary.SelectNodes(@"//Answer[Subcategory='" + SubcategoryID + @"']");
				// Only the first Answer of the subcategory is used by default. An empty node list
				// gives null here, and the catch returns an empty string.
				tempXmlNode = queryAnswer[0];
				string sMessageID;
				if (Value)
				{
					sMessageID = tempXmlNode.SelectSingleNode(@"RecTrue").InnerText;
				}
				else
				{
					sMessageID = tempXmlNode.SelectSingleNode(@"RecFalse").InnerText;
				}
				// if there is more than one recommendation - special handling
				if (sMessageID == "R359" && queryAnswer.Count > 1)
				{
					try
					{
						for (int iCount = 1; iCount < queryAnswer.Count; iCount++)
						{
							tempXmlNode = queryAnswer[iCount];
							string newID = string.Empty;
							if (Value)
							{
								newID = tempXmlNode.SelectSingleNode(@"RecTrue").InnerText;
							}
							else
							{
								newID = tempXmlNode.SelectSingleNode(@"RecFalse").InnerText;
							}
							if (newID != string.Empty)
							{
								sMessageID = newID;
								break;
							}
						}
					}
					catch (Exception)
					{
						// do nothing
					}
				}
				// Load Message
				tempXmlNode = ReportLibrary.SelectSingleNode(@"//Message[ID='" + sMessageID + @"']");
				if (tempXmlNode != null)
				{
					if (tempXmlNode.SelectSingleNode(@"Text/" + LanguageID) != null)
					{
						return tempXmlNode.SelectSingleNode(@"Text/" + LanguageID).InnerText;
					}
					else if (LanguageID != "en" && tempXmlNode.SelectSingleNode(@"Text/en") != null)
					{
						return tempXmlNode.SelectSingleNode(@"Text/en").InnerText;
					}
					else
					{
						return string.Empty;
					}
				}
				else
				{
					return "";
				}
			}
			catch (Exception)
			{
				return "";
			}
		} // GetSubcategoryRecommendation

		/// <summary>
		/// Get best practice for a subcategory
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="SubcategoryID">Subcategory ID</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns></returns>
		protected string GetBestPractice(XmlDocument ReportLibrary, 
			string SubcategoryID,
			string LanguageID)
		{
			try
			{
				XmlNode tempXmlNode;
				// The best practice is the first Message linked to the subcategory. A null return,
				// rather than an empty string, marks the cases where no text was found.
				tempXmlNode = ReportLibrary.SelectSingleNode(@"//Message[Subcategory='" + SubcategoryID + @"']");
				if (tempXmlNode != null)
				{
					if (tempXmlNode.SelectSingleNode(@"Text/" + LanguageID) != null)
					{
						return tempXmlNode.SelectSingleNode(@"Text/" + LanguageID).InnerText;
					}
					else
					{
						if (LanguageID != "en" && tempXmlNode.SelectSingleNode("Text/en") != null)
						{
							return tempXmlNode.SelectSingleNode("Text/en").InnerText;
						}
						else
						{
							return null;
						}
					}
				}
				else
				{
					return null;
				}
			}
			catch (Exception)
			{
				return "";
			}
		} // GetBestPractice


		/// <summary>
		/// Return a localized string for a label by ID
		/// </summary>
		/// <param name="ReportLibrary">The XmlDocument containing the report's data</param>
		/// <param name="LabelID">Label ID</param>
		/// <param name="LanguageID">2 digit identifier for language to return data in</param>
		/// <returns></returns>
		protected string GetLabel(XmlDocument ReportLibrary, string LabelID, string LanguageID)
		{
			try
			{
				XmlNode tempXmlNode;
				tempXmlNode = ReportLibrary.SelectSingleNode(@"//Label[ID='" + LabelID + @"']");
				// No English fallback for labels: a label missing in the requested language
				// returns an empty string, so the table title is left blank.
				tempXmlNode = tempXmlNode.SelectSingleNode(@"Text/" + LanguageID);

				// return the value

				return tempXmlNode.InnerText;
			}
			catch (Exception)
			{
				return "";
			}
		} // GetLabel

		#endregion
	}
}

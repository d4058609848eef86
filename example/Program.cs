using System; // for Console
using System.Collections; // for ArrayList
using System.Collections.Generic; // for Dictionary
using System.IO; // for reading the template and writing the report
using System.Xml; // for the report library

namespace Example
{
	/// <summary>
	/// Does the caller's part: hands the report library, the template and an
	/// assessment's results to MsatReportBuilder and writes the report
	/// </summary>
	public class Program
	{
		/// <summary>
		/// Builds report.html beside the images folder in the program's output folder
		/// and prints its path
		/// </summary>
		public static void Main()
		{
			string sFolder = AppContext.BaseDirectory;
			string sLanguageID = "en";

			var xmlReportLibrary = new XmlDocument();
			xmlReportLibrary.Load(Path.Combine(sFolder, "ReportLibrary.xml"));
			string sHtml = File.ReadAllText(Path.Combine(sFolder, "Template.html"));

			// the assessment's results
			var dictionaryAnswers = new Dictionary<string, bool> { { "AN1", true }, { "AN2", false }, { "AN3", true }, { "AN4", true } };
			var dictionaryResponses = new Dictionary<string, ArrayList>
			{
				{ "Q1", new ArrayList { "A stateful firewall" } },
				{ "Q2", new ArrayList { "Servers", "Workstations" } },
				{ "Q3", new ArrayList { "Daily" } }
			};
			var dictionaryScores = new Dictionary<string, string> { { "S1", "green" }, { "S2", "yellow" }, { "S3", "red" }, { "S4", "green" } };
			var arrayAnswerTasks = new ArrayList { "AN3", "AN2", "AN4" };
			var arrayHighPriority = new ArrayList { "S3" };
			var arrayMedPriority = new ArrayList { "S2" };
			var arrayLowPriority = new ArrayList { "S4" };
			var dictionaryDefense = new Dictionary<string, string> { { "A1", "yellow" }, { "A2", "green" } };
			var dictionaryMaturity = new Dictionary<string, string> { { "A1", "red" }, { "A2", "yellow" } };

			var builder = new MsatReportBuilder.MsatReportBuilder();
			sHtml = builder.AddSubcategoryTables(xmlReportLibrary, sHtml, dictionaryAnswers, sLanguageID);
			sHtml = builder.AddQuestionResponseTables(xmlReportLibrary, sHtml, dictionaryResponses, sLanguageID);
			sHtml = builder.FillScoreCard(xmlReportLibrary, sHtml, dictionaryScores);
			// Both task list calls fill the same task markers: the list of answers fills the task
			// tables first, so that the subcategory lists then fill the remaining list markers.
			sHtml = builder.AddPrioritizedTaskList(xmlReportLibrary, sHtml, arrayAnswerTasks, sLanguageID);
			sHtml = builder.AddPrioritizedTaskList(xmlReportLibrary, sHtml, arrayHighPriority, arrayMedPriority, arrayLowPriority, sLanguageID);
			sHtml = builder.FillAreaScoreCard(xmlReportLibrary, sHtml, dictionaryDefense, dictionaryMaturity);

			string sReportPath = Path.Combine(sFolder, "report.html");
			File.WriteAllText(sReportPath, sHtml);
			Console.WriteLine(sReportPath);
		}
	}
}

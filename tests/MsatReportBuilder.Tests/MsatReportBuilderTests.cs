/*
 * Tests MsatReportBuilder's six public jobs against the small report library in LibraryXml, each
 * test building a fresh builder and library so no state is shared between them. Every test passes
 * a template made of HTML comment markers and checks the returned HTML, either with string asserts
 * or by reading it back through Dots, Rows or a split on '|'. The first region holds the library
 * and helpers, the second checks each job once, and the third pins down the rules those jobs rest
 * on: averaging, language fallback, splitting by position, R359 and empty or failing input.
 */
using System.Collections; // for ArrayList
using System.Collections.Generic; // for Dictionary
using System.Linq; // for Select
using System.Text.RegularExpressions; // for reading the dots back
using System.Xml; // for the report library
using Xunit;

namespace MsatReportBuilder.Tests
{
	/// <summary>
	/// Runs the six public jobs of MsatReportBuilder on a small report library
	/// and checks the HTML they give back
	/// </summary>
	public class MsatReportBuilderTests
	{
		#region "Report library and helpers"

		/// <summary>
		/// Small report library: S1 and S2 plain, S3 with the R359 recommendation,
		/// S5 whose RecTrue message has French text only, AN6 whose finding message is missing
		/// </summary>
		private const string LibraryXml = @"<root>
			<Label><ID>L1001</ID><Text><en>Finding</en></Text></Label>
			<Label><ID>L1002</ID><Text><en>Recommendation</en></Text></Label>
			<Label><ID>L1003</ID><Text><en>Subcategory</en></Text></Label>
			<Label><ID>L1004</ID><Text><en>Best Practice</en></Text></Label>
			<Label><ID>L1005</ID><Text><en>Category</en></Text></Label>
			<Label><ID>L1007</ID><Text><en>Area</en></Text></Label>
			<Area><ID>A1</ID><Text><en>Infrastructure</en></Text></Area>
			<Area><ID>A2</ID><Text><en>Operations</en></Text></Area>
			<Category><ID>C1</ID><Text><en>Perimeter</en></Text></Category>
			<Category><ID>C2</ID><Text><en>Recovery</en></Text></Category>
			<Subcategory><ID>S1</ID><Text><en>Firewall</en><fr>Pare-feu</fr></Text></Subcategory>
			<Subcategory><ID>S2</ID><Text><en>Antivirus</en></Text></Subcategory>
			<Subcategory><ID>S3</ID><Text><en>Backup</en></Text></Subcategory>
			<Subcategory><ID>S5</ID><Text><en>Restore</en></Text></Subcategory>
			<ScoreRelationship><Area>A1</Area><Category>C1</Category><Subcategory>S1</Subcategory></ScoreRelationship>
			<ScoreRelationship><Area>A1</Area><Category>C1</Category><Subcategory>S2</Subcategory></ScoreRelationship>
			<ScoreRelationship><Area>A1</Area><Category>C1</Category><Subcategory>S3</Subcategory></ScoreRelationship>
			<ScoreRelationship><Area>A2</Area><Category>C2</Category><Subcategory>S5</Subcategory></ScoreRelationship>
			<Message><ID>BP1</ID><Subcategory>S1</Subcategory><Text><en>Filter traffic at the edge.</en></Text></Message>
			<Message><ID>F1T</ID><Text><en>A firewall is in place.</en></Text></Message>
			<Message><ID>F1F</ID><Text><en>No firewall.</en></Text></Message>
			<Message><ID>R1T</ID><Text><en>Review firewall rules.</en></Text></Message>
			<Message><ID>R1F</ID><Text><en>Install a firewall.</en></Text></Message>
			<Message><ID>F2T</ID><Text><en>Antivirus runs.</en></Text></Message>
			<Message><ID>F2F</ID><Text><en>Antivirus is missing.</en></Text></Message>
			<Message><ID>R2T</ID><Text><en>Update signatures.</en></Text></Message>
			<Message><ID>R2F</ID><Text><en>Deploy antivirus.</en></Text></Message>
			<Message><ID>R359</ID><Text><en>See the next answer.</en></Text></Message>
			<Message><ID>R3B</ID><Text><en>Test backups weekly.</en></Text></Message>
			<Message><ID>R5T</ID><Text><fr>Testez les restaurations.</fr></Text></Message>
			<Message><ID>R5F</ID><Text><en>Plan a restore test.</en></Text></Message>
			<Answer><ID>AN1</ID><Subcategory>S1</Subcategory><FindTrue>F1T</FindTrue><FindFalse>F1F</FindFalse><RecTrue>R1T</RecTrue><RecFalse>R1F</RecFalse></Answer>
			<Answer><ID>AN2</ID><Subcategory>S2</Subcategory><FindTrue>F2T</FindTrue><FindFalse>F2F</FindFalse><RecTrue>R2T</RecTrue><RecFalse>R2F</RecFalse></Answer>
			<Answer><ID>AN3</ID><Subcategory>S3</Subcategory><RecTrue>R359</RecTrue><RecFalse>R359</RecFalse></Answer>
			<Answer><ID>AN4</ID><Subcategory>S3</Subcategory><RecTrue>R3B</RecTrue><RecFalse>R3B</RecFalse></Answer>
			<Answer><ID>AN5</ID><Subcategory>S5</Subcategory><RecTrue>R5T</RecTrue><RecFalse>R5F</RecFalse></Answer>
			<Answer><ID>AN6</ID><Subcategory>S2</Subcategory><FindTrue>F404</FindTrue><FindFalse>F404</FindFalse><RecTrue>R2T</RecTrue><RecFalse>R2F</RecFalse></Answer>
			<Question><ID>Q1</ID><Text><en>Do you use a firewall?</en></Text></Question>
			<Question><ID>Q2</ID><Text><en>Do you back up?</en></Text></Question>
		</root>";

		/// <summary>
		/// The six task markers are joined by '|', so splitting the result on '|' gives the high,
		/// medium and low tables in parts 0 to 2 and the lists in parts 3 to 5; this only holds
		/// while no filled text contains '|'.
		/// </summary>
		private const string TaskTemplate = "<!--High Priority Tasks-->|<!--Medium Priority Tasks-->|<!--Low Priority Tasks-->" +
			"|<!--High Priority List-->|<!--Medium Priority List-->|<!--Low Priority List-->";

		/// <summary>
		/// Loads a new document on every call, so a test that changes the library cannot affect
		/// another test.
		/// </summary>
		private static XmlDocument Library()
		{
			var xmlLibrary = new XmlDocument();
			xmlLibrary.LoadXml(LibraryXml);
			return xmlLibrary;
		}

		/// <summary>
		/// Wraps the items in the ArrayList the builder's task and response parameters take; List()
		/// with no items gives an empty list.
		/// </summary>
		private static ArrayList List(params string[] Items) => new ArrayList(Items);

		/// <summary>
		/// The colours of the dots in the HTML, in order, joined by commas
		/// </summary>
		private static string Dots(string Html) =>
			string.Join(",", Regex.Matches(Html, @"dot_(\w+)\.gif").Select(m => m.Groups[1].Value));

		/// <summary>
		/// Counts only the literal "&lt;tr&gt;", so a row written with attributes would not be
		/// counted.
		/// </summary>
		private static int Rows(string Html) => Regex.Matches(Html, "<tr>").Count;

		/// <summary>
		/// The task template filled by the subcategory overload with one high priority subcategory
		/// </summary>
		private static string HighTasks(string SubcategoryID, string LanguageID) =>
			new MsatReportBuilder().AddPrioritizedTaskList(Library(), TaskTemplate, List(SubcategoryID), List(), List(), LanguageID);

		#endregion

		#region "One test a job"

		[Fact]
		public void AddSubcategoryTables_FillsHeaderAndTrueOrFalseRows()
		{
			var sHtml = new MsatReportBuilder().AddSubcategoryTables(Library(),
				"<!--Subcategory Table S1-->|<!--Subcategory Table S2-->",
				new Dictionary<string, bool> { { "AN1", true }, { "AN2", false } }, "en");

			// The '|' between the two markers stays in the output, so parts[0] holds S1's table
			// and parts[1] holds S2's.
			var parts = sHtml.Split('|');
			Assert.Contains("<p>Firewall</p>", parts[0]);
			Assert.Contains("<p>Filter traffic at the edge.</p>", parts[0]);
			// AN1 is true, so S1's table shows the FindTrue and RecTrue texts; AN2 is false, so
			// S2's table shows the FindFalse and RecFalse texts.
			Assert.Contains("<p>A firewall is in place.</p>", parts[0]);
			Assert.Contains("<p>Review firewall rules.</p>", parts[0]);
			Assert.Contains("<p>Best Practice</p>", parts[0]);
			Assert.Contains("<p>Antivirus is missing.</p>", parts[1]);
			Assert.Contains("<p>Deploy antivirus.</p>", parts[1]);
			Assert.EndsWith("</table>", parts[1]);
			// No "<!--" may remain, so both markers are replaced rather than kept beside the
			// tables.
			Assert.DoesNotContain("<!--", sHtml);
		}

		[Fact]
		public void AddQuestionResponseTables_AddsRowForEachAnsweredQuestion()
		{
			var sHtml = new MsatReportBuilder().AddQuestionResponseTables(Library(), "<table><!--Question Response Table--></table>",
				new Dictionary<string, ArrayList> { { "Q1", List("Yes", "Partly") } }, "en");

			// Each response is written as its own paragraph followed by an empty one, so "Yes"
			// becomes "<p>Yes</p><p></p>".
			Assert.Contains("Do you use a firewall?</td> <td class=\"datacell\"><p>Yes</p><p></p><p>Partly</p><p></p></td>", sHtml);
			// Q2 is in the library but has no response, so it gets no row.
			Assert.DoesNotContain("Do you back up?", sHtml);
		}

		[Fact]
		public void FillScoreCard_FillsSubcategoryCategoryAndAreaDots()
		{
			var sHtml = new MsatReportBuilder().FillScoreCard(Library(),
				"<!--Score Dot S1--><!--Score Dot S2--><!--Score Dot C1--><!--Score Dot A1-->",
				new Dictionary<string, string> { { "S1", "Green" }, { "S2", "yellow" } });

			// "Green" comes out as dot_green, so colour case is ignored. C1 covers S1 green and S2
			// yellow and gives yellow, and A1, which holds only C1, repeats yellow. Dots follow
			// the markers' order.
			Assert.Equal("green,yellow,yellow,yellow", Dots(sHtml));
		}

		[Fact]
		public void AddPrioritizedTaskList_BySubcategory_FillsTablesAndLists()
		{
			var parts = new MsatReportBuilder().AddPrioritizedTaskList(Library(), TaskTemplate,
				List("S1"), List("S2"), List(), "en").Split('|');

			Assert.Contains("<p>Area: Infrastructure</p> <p>Category: Perimeter</p> <p>Subcategory: Firewall</p>", parts[0]);
			Assert.Contains("Review firewall rules.", parts[0]);
			Assert.Contains("Update signatures.", parts[1]);
			// The low list is empty, so its marker is replaced by nothing rather than left in
			// place.
			Assert.Equal("", parts[2]);
			// Each list holds one paragraph per subcategory name, in the same priority order as
			// the tables.
			Assert.Equal(new[] { "<p>Firewall</p>", "<p>Antivirus</p>", "" }, parts.Skip(3));
		}

		[Fact]
		public void AddPrioritizedTaskList_ByAnswer_FillsHighTable()
		{
			// The answer overload takes only one list, yet a single answer lands in the high table
			// with its subcategory header and RecTrue text.
			var parts = new MsatReportBuilder().AddPrioritizedTaskList(Library(), TaskTemplate, List("AN2"), "en").Split('|');

			Assert.Contains("<p>Area: Infrastructure</p> <p>Category: Perimeter</p> <p>Subcategory: Antivirus</p>", parts[0]);
			Assert.Contains("Update signatures.", parts[0]);
			Assert.Equal(new[] { "", "" }, parts.Skip(1).Take(2));
		}

		[Fact]
		public void FillAreaScoreCard_FillsDefenseAndMaturityDots()
		{
			// A2 has no maturity score, but the template has no marker for it either, so it gives
			// no dot.
			var sHtml = new MsatReportBuilder().FillAreaScoreCard(Library(),
				"<!--Risk-Defense A1--><!--Security Maturity A1--><!--Risk-Defense A2-->",
				new Dictionary<string, string> { { "A1", "red" }, { "A2", "YELLOW" } },
				new Dictionary<string, string> { { "A1", "green" } });

			// "YELLOW" comes out lower case, and the dots follow the markers' order: A1 defense,
			// A1 maturity, then A2 defense.
			Assert.Equal("red,green,yellow", Dots(sHtml));
		}

		#endregion

		#region "Rules the jobs rest on"

		[Theory]
		[InlineData("green", "green", "green", "green")]
		[InlineData("green", "green", "red", "yellow")]
		[InlineData("green", "red", "none", "red")]
		public void FillScoreCard_AveragesCategoryAndArea(string S1, string S2, string S3, string Expected)
		{
			// C1 holds S1 to S3 and A1 holds only C1, so the category dot and the area dot must
			// always agree.
			var sHtml = new MsatReportBuilder().FillScoreCard(Library(), "|<!--Score Dot C1-->|<!--Score Dot A1-->",
				new Dictionary<string, string> { { "S1", S1 }, { "S2", S2 }, { "S3", S3 } });

			// Worked cases: three greens give green; green, green, red give yellow; green, red and
			// "none" give red.
			Assert.Equal(Expected + "," + Expected, Dots(sHtml));
		}

		[Fact]
		public void Names_FallBackToEnglish()
		{
			var sHtml = HighTasks("S1", "fr");

			// The labels have English text only and no fallback, so under "fr" they come out empty
			// before each colon. The area and category names fall back to English, while S1 uses
			// its French name.
			Assert.Contains("<p>: Infrastructure</p> <p>: Perimeter</p> <p>: Pare-feu</p>", sHtml);
			// R1T has no French text, so the English recommendation is used.
			Assert.Contains("Review firewall rules.", sHtml);
			Assert.Contains("<p>Pare-feu</p>", sHtml);
		}

		[Fact]
		public void AddPrioritizedTaskList_ByAnswer_SplitsByPosition()
		{
			var parts = new MsatReportBuilder().AddPrioritizedTaskList(Library(), TaskTemplate,
				List("AN1", "AN2", "AN3", "AN4", "AN5", "AN2", "AN1"), "en").Split('|');

			// Seven answers give 5, 2 and 0 rows. The first five fill the high table, the rest go
			// to medium, and repeated IDs still get a row each.
			Assert.Equal(new[] { 5, 2, 0 }, parts.Take(3).Select(Rows));
			// AN2 and AN1 sit sixth and seventh, so their subcategories appear in the medium
			// table.
			Assert.Contains("Antivirus", parts[1]);
			Assert.Contains("Firewall", parts[1]);
		}

		[Fact]
		public void AddPrioritizedTaskList_BySubcategory_R359TakesNextAnswersRecommendation()
		{
			// S3 has AN3, whose recommendation is R359, and AN4, whose recommendation is R3B;
			// R359's own text must not show, and the next answer's recommendation takes its place.
			var sHtml = HighTasks("S3", "en");

			Assert.Contains("Test backups weekly.", sHtml);
			Assert.DoesNotContain("See the next answer.", sHtml);
		}

		[Fact]
		public void AddPrioritizedTaskList_BySubcategory_EmptyHighListStillFillsMedium()
		{
			var parts = new MsatReportBuilder().AddPrioritizedTaskList(Library(), TaskTemplate,
				List(), List("S1"), List(), "en").Split('|');

			// An empty high list gives an empty high table and list without shifting S1 out of the
			// medium ones.
			Assert.Equal(new[] { 0, 1, 0 }, parts.Take(3).Select(Rows));
			Assert.Equal(new[] { "", "<p>Firewall</p>", "" }, parts.Skip(3));
		}

		[Fact]
		public void AddPrioritizedTaskList_BySubcategory_RecTrueWithoutLanguageFallsBackToRecFalse()
		{
			var sHtml = HighTasks("S5", "en");

			// R5T has French text only, so under "en" the cell falls back to R5F's text instead of
			// printing the message ID.
			Assert.Contains("<td class=\"datacell\" width=\"66%\">Plan a restore test.<p>", sHtml);
			Assert.DoesNotContain("R5T", sHtml);
		}

		[Fact]
		public void GuardPaths_LeaveTemplateUnchanged()
		{
			var builder = new MsatReportBuilder();
			const string sTemplate = "<!--Subcategory Table S2--><!--Question Response Table-->";

			// An empty answer or response dictionary returns the template unchanged, with both
			// markers still there.
			Assert.Equal(sTemplate, builder.AddSubcategoryTables(Library(), sTemplate, new Dictionary<string, bool>(), "en"));
			Assert.Equal(sTemplate, builder.AddQuestionResponseTables(Library(), sTemplate, new Dictionary<string, ArrayList>(), "en"));
			// AN6's finding message is missing, so it gives no row and the marker stays
			Assert.Equal(sTemplate, builder.AddSubcategoryTables(Library(), sTemplate, new Dictionary<string, bool> { { "AN6", true } }, "en"));
		}

		#endregion
	}
}

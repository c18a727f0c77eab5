/*
 * Builds a PDF estimation report with MigraDocCore and saves it to a file. Execute picks a list of
 * EstimationSection entries: four when no written checksum is given, and five, with a conversion
 * page in second place, when one is. It then writes a front page with a footer and a linked table
 * of contents, and adds one document section per entry. Each entry's callback appends its content
 * to document.LastSection, so each callback has to run right after its section is added. The page
 * builders read estimation results and matched coordinates from the view models, and the shared
 * helpers fill MigraDoc tables and paragraphs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharpCore.Pdf;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using PdfSharpCore.Utils;
using SixLabors.ImageSharp.PixelFormats;
using Mapsui.Rendering.Skia;
using static System.Math;

namespace GTransGUI.ViewModel.Report
{
    // The report is built with MigraDocCore; the qualified MigraDoc names below are its names.
    using MigraDoc = MigraDocCore;

    /// <summary>
    /// Only Execute is public, and every other member is a private static helper, so the class
    /// keeps no state between calls. Each call builds a new Document, and the only process-wide
    /// effect is the image source implementation set once in Execute.
    /// </summary>
    public class GenrerateEstimationReport
    {
        /// <summary>
        /// Holds one report section: its title, the callback that writes its pages, and the data
        /// that callback reads. It is a struct, so each callback receives its own copy, and changes
        /// made inside a callback never reach the list in Execute.
        /// </summary>
        private struct EstimationSection
        {
            /// <summary>
            /// Used both as the section heading text and as the bookmark name that the table of
            /// contents links to. Each Name in one report must therefore be distinct for each link
            /// to land on its own section.
            /// </summary>
            public string Name { get; set; }
            /// <summary>
            /// Called once per section in list order, after the section's heading paragraph exists.
            /// The callback should write only to document.LastSection.
            /// </summary>
            public GenerateDocCallbackDelegate GenerateDocCallback { get; set; }

            public EstimationResultControlViewModel Results { get; set; }
            public EstimationMatchCoordinatesViewModel Match { get; set; }

            /// <summary>
            /// Set only for the summary section, which is the only entry whose callback,
            /// CreateSummaryPage, reads it. In the other entries it stays at its default.
            /// </summary>
            public EstimationMapHandler MapHandler { get; set; }

            /// <summary>
            /// Conversion and WrittenChecksum are set only on the conversion section, which exists
            /// only in the non-preliminary list. CreateConversionPage relies on both being filled.
            /// </summary>
            public GTransCLR.CoordinateConversion Conversion { get; set; }
            public string? WrittenChecksum { get; set; }
        }

        /// <summary>
        /// Shared signature of the page builders, so Execute can store CreateSummaryPage,
        /// CreateConversionPage, CreateMatchingPage, CreateTransformationPage and
        /// CreateResidualPage in the same field and call them uniformly.
        /// </summary>
        private delegate void GenerateDocCallbackDelegate(
            IGTServiceProvider serviceProvider,
            Document document,
            EstimationSection estSection);

        /// <summary>
        /// Runs the whole report in a fixed order: page setup and styles, section list, front page
        /// with footer, table of contents, one section per entry, then render and save. Nothing
        /// here catches exceptions, so failures in image loading, rendering or writing the file
        /// reach the caller, and no file is written when rendering fails.
        /// </summary>
        public static void Execute(
            IGTServiceProvider serviceProvider,
            string filename,
            EstimationResultControlViewModel results,
            EstimationMatchCoordinatesViewModel match,
            GTransCLR.CoordinateConversion conversion,
            string? writtenChecksum,
            EstimationMapHandler mapHandler)
        {
            // MigraDocCore reads images through this once-set implementation.
            ImageSource.ImageSourceImpl ??= new ImageSharpImageSource<Rgba32>();

            // If we don't have a checksum we got here from the export command
            bool preliminary = string.IsNullOrEmpty(writtenChecksum);

            // Create a MigraDoc document
            var document = new Document();
            // Setup for every section. The bottom margin is 0.7 in (about 1.78 cm). The footer
            // sits 0.2 in (about 0.51 cm) above the bottom edge, inside that margin.
            document.DefaultPageSetup.BottomMargin = Unit.FromInch(0.7);
            document.DefaultPageSetup.FooterDistance = Unit.FromInch(0.2);
            document.DefaultPageSetup.PageFormat = PageFormat.A4;

            // Create the styles we need...
            Style style = document.Styles.AddStyle("WarningBackground", "Normal");
            // A named style based on "Normal" with 22 pt text and a paragraph shading. The warning
            // rows further down set the same RGB color directly on cells and rows, not through
            // this style.
            style.Font.Size = 22;
            style.ParagraphFormat.Shading.Color = new MigraDoc.DocumentObjectModel.Color(217, 138, 129);

            // Create the document sections and the page layout
            List<EstimationSection>? estimationSections = null;
            // A null or empty checksum makes the report preliminary. The preliminary list has no
            // conversion page and never reads conversion or writtenChecksum in its sections.
            if (preliminary)
            {
                estimationSections = new List<EstimationSection>
                {
                    new EstimationSection()
                    {
                        // Only the summary entry gets the map handler, because only its page
                        // renders map images.
                        Name = Properties.ResourceEstimationReport.SectionSummaryHeader,
                        GenerateDocCallback = CreateSummaryPage,
                        Results = results,
                        Match = match,
                        MapHandler = mapHandler
                    },
                    new EstimationSection()
                    {
                        Name = Properties.ResourceEstimationReport.SectionMatchingHeader,
                        GenerateDocCallback = CreateMatchingPage,
                        Results = results,
                        Match = match
                    },
                    new EstimationSection()
                    {
                        Name = Properties.ResourceEstimationReport.SectionTransformationHeader,
                        GenerateDocCallback = CreateTransformationPage,
                        Results = results,
                        Match = match
                    },
                    new EstimationSection()
                    {
                        Name = Properties.ResourceEstimationReport.SectionResidualHeader,
                        GenerateDocCallback = CreateResidualPage,
                        Results = results,
                        Match = match
                    }
                };
            }
            else
            {
                // Non-preliminary order is summary, conversion, matching, transformation,
                // residual. The conversion entry is the only one given the conversion and
                // checksum.
                estimationSections = new List<EstimationSection>
                {
                    new EstimationSection()
                    {
                        Name = Properties.ResourceEstimationReport.SectionSummaryHeader,
                        GenerateDocCallback = CreateSummaryPage,
                        Results = results,
                        Match = match,
                        MapHandler = mapHandler
                    },
                    new EstimationSection()
                    {
                        Name = Properties.ResourceEstimationReport.SectionConversionHeader,
                        GenerateDocCallback = CreateConversionPage,
                        Results = results,
                        Match = match,
                        Conversion = conversion,
                        WrittenChecksum = writtenChecksum
                    },
                    new EstimationSection()
                    {
                        Name = Properties.ResourceEstimationReport.SectionMatchingHeader,
                        GenerateDocCallback = CreateMatchingPage,
                        Results = results,
                        Match = match
                    },
                    new EstimationSection()
                    {
                        Name = Properties.ResourceEstimationReport.SectionTransformationHeader,
                        GenerateDocCallback = CreateTransformationPage,
                        Results = results,
                        Match = match
                    },
                    new EstimationSection()
                    {
                        Name = Properties.ResourceEstimationReport.SectionResidualHeader,
                        GenerateDocCallback = CreateResidualPage,
                        Results = results,
                        Match = match
                    }
                };
            }

            // Create the first page and the footer
            CreateFrontPageAndFooter(serviceProvider, document, preliminary, conversion);

            // Must run after CreateFrontPageAndFooter and before the loop. It writes into
            // document.LastSection, which at this point is the front-page section. Moving it into
            // or after the loop would put the table of contents inside a report section.
            DefineTableOfContents(serviceProvider, document, estimationSections);

            // Create each sections page
            foreach (var eSection in estimationSections)
            {
                // Create the first page
                Paragraph par = document.AddSection().AddParagraph();
                // The bookmark uses the same string as the hyperlinks built in
                // DefineTableOfContents. Renaming one without the other breaks the table of
                // contents links and page numbers.
                par.AddBookmark(eSection.Name);
                par.Format.Font.Size = 30;
                par.Format.SpaceAfter = "2cm";
                par.AddFormattedText(eSection.Name, TextFormat.Bold);
                par.AddLineBreak();

                // The callback finds its target through document.LastSection, which is the section
                // added just above. So the call has to stay inside the loop right after
                // AddSection.
                eSection.GenerateDocCallback(serviceProvider, document, eSection);
            }

            // Create a renderer for the MigraDoc document.
            PdfDocumentRenderer renderer = new PdfDocumentRenderer(true)
            {
                Document = document
            };

            // Lays the document out into renderer.PdfDocument, which the save below depends on.
            // The true passed to the constructor asks MigraDoc for Unicode text encoding, which
            // the α and ß symbols on the transformation page need.
            renderer.RenderDocument();

            // And save the document to file
            renderer.PdfDocument.Save(filename);
        }

        /// <summary>
        /// Writes the first section: logo, product title, report subtitle and a footer with
        /// creation info. Execute calls this before anything else, and the table of contents is
        /// then appended to this same section.
        /// </summary>
        private static void CreateFrontPageAndFooter(
            IGTServiceProvider serviceProvider,
            Document document,
            bool preliminary,
            GTransCLR.CoordinateConversion conversion)
        {
            Section section = document.AddSection();

            // The path is relative, so loading depends on the process's current working directory.
            // A missing file makes image loading fail during rendering, not here.
            Image image = section.AddImage(ImageSource.FromFile("Resources/Images/logo256x256px.png"));
            image.Height = "2.5cm";
            // Only the height is set. With the aspect ratio locked, the width follows from the
            // image's own proportions.
            image.LockAspectRatio = true;
            image.Left = ShapePosition.Center;

            // Create title
            Paragraph pgTitle = section.AddParagraph();
            pgTitle.Format.Font.Size = 30;
            pgTitle.Format.Alignment = ParagraphAlignment.Center;
            pgTitle.Format.SpaceAfter = "2cm";
            pgTitle.AddFormattedText("GTrans", TextFormat.Bold);
            pgTitle.AddLineBreak();

            Paragraph pgTitle2 = section.AddParagraph();
            pgTitle2.Format.Font.Size = 20;
            pgTitle2.Format.Alignment = ParagraphAlignment.Center;

            // The preliminary subtitle takes no arguments. The final one formats the conversion
            // name into the resource string, which is the only place this method reads conversion.
            if (preliminary)
                pgTitle2.AddText(Properties.ResourceEstimationReport.EstimationReportPrel);
            else
                pgTitle2.AddText(string.Format(Properties.ResourceEstimationReport.EstimationReport,
                    conversion.Name));

            pgTitle2.AddLineBreak();

            // Create footer
            Paragraph pgFooter = section.Footers.Primary.AddParagraph();
            // The footer is attached to this first section. Its 8 pt text combines the current
            // local time, the app version from settings and the OS user name.
            pgFooter.Format.Font.Size = 8;

            // Environment.UserName is the login name of the account running the process, so the
            // footer shows whoever generated the report.
            string userName = Environment.UserName;
            // Both branches pass the same three arguments in the same order (time, version, user)
            // and differ only in the resource format string. DateTime.Now.ToString() uses the
            // current culture's format.
            if (preliminary)
                pgFooter.AddText(string.Format(Properties.ResourceEstimationReport.ReportCreateInfoPrel,
                    DateTime.Now.ToString(), serviceProvider.Settings.AppSettings.Version, userName));
            else
                pgFooter.AddText(string.Format(Properties.ResourceEstimationReport.ReportCreateInfo,
                    DateTime.Now.ToString(), serviceProvider.Settings.AppSettings.Version, userName));
        }

        /// <summary>
        /// Adds a "contents" page with one centered, blue, clickable entry per section. Each entry
        /// shows the section name, a dotted tab leader and the page number of that section's
        /// bookmark.
        /// </summary>
        private static void DefineTableOfContents(
            IGTServiceProvider serviceProvider,
            Document document,
            List<EstimationSection> sections)
        {
            // LastSection is the front-page section. The page break starts a new page without
            // starting a new section, so the table of contents shares the front page's section and
            // footer.
            Section section = document.LastSection;
            // Create a new page
            section.AddPageBreak();

            // Create the item table of contents
            var pgTOC = section.AddParagraph(Properties.ResourceEstimationReport.TableOfContents);
            pgTOC.Format.Font.Size = 20;
            pgTOC.Format.Alignment = ParagraphAlignment.Center;
            // A fixed 4 cm gap below the heading pushes the entries down the page. It is not
            // computed from the number of entries.
            pgTOC.Format.SpaceAfter = "4cm";

            foreach (var eSection in sections)
            {
                // Create TOC paragraph
                var pgItem = section.AddParagraph();
                // Clearing the inherited tab stops leaves only the centered tab at half the
                // default page width. That tab is the one the "\t" after each name jumps to, with
                // dots filling the gap.
                pgItem.Format.TabStops.Clear();
                pgItem.Format.TabStops.AddTabStop(document.DefaultPageSetup.PageWidth / 2,
                    TabAlignment.Center, TabLeader.Dots);
                pgItem.Format.Alignment = ParagraphAlignment.Center;
                pgItem.Format.Font.Size = 16;
                pgItem.Format.Font.Color = MigraDoc.DocumentObjectModel.Colors.Blue;

                // Create proper length of tab + reference link
                Hyperlink link = pgItem.AddHyperlink(eSection.Name);
                link.AddFormattedText(eSection.Name + "\t");
                // The page reference is resolved at render time to the page holding the bookmark
                // with this name. A name with no matching bookmark gives no valid page number.
                link.AddPageRefField(eSection.Name);
            }
        }

        /// <summary>
        /// Writes the conversion page: the conversion's name, the checksum that was written, and a
        /// sentence that depends on how many coordinate operators the conversion holds. It reads
        /// Conversion and WrittenChecksum, which only the conversion entry sets.
        /// </summary>
        private static void CreateConversionPage(
            IGTServiceProvider serviceProvider,
            Document document,
            EstimationSection eSection)
        {
            Section section = document.LastSection;
            Paragraph pgLast = section.LastParagraph;

            var pgConv = section.AddParagraph();
            pgConv.Format.Font.Size = 12;
            pgConv.AddText(Properties.ResourceEstimationReport.ConversionPresentConversionName);
            pgConv.AddSpace(1);
            // The name is appended as a separate formatted run, so only the name is bold and
            // italic and the resource label before it stays plain.
            var ftConvName = pgConv.AddFormattedText(eSection.Conversion.Name);
            ftConvName.Bold = true;
            ftConvName.Italic = true;
            pgConv.AddLineBreak();

            // The checksum is the string passed to Execute. Its non-empty value is what made this
            // page appear at all.
            pgConv.AddText(string.Format(
                Properties.ResourceEstimationReport.ConversionPresentConversionChecksum,
                eSection.WrittenChecksum));
            pgConv.AddLineBreak();
            pgConv.AddLineBreak();

            // Looks up the resource entry whose key is the enum value's name. For example,
            // EstimationType.Helmert reads the entry keyed "Helmert", which gives the display name
            // of the estimation type.
            string resourceKeyEstimationType =
                Properties.ResourceKeys.ResourceManager.GetString(eSection.Results.EstimationType.ToString());
            int nrUsed = eSection.Results.EstimationInfo.NrUsed;

            // One operator selects the text without a residual surface, and two selects the text
            // with one, which also receives the used-point count. Any other count adds no
            // sentence.
            if (eSection.Conversion.CoordinateOperators.Count == 1)
            {
                pgConv.AddText(string.Format(
                    Properties.ResourceEstimationReport.ConversionWithoutResidualSurface,
                    resourceKeyEstimationType));
            }
            else if (eSection.Conversion.CoordinateOperators.Count == 2)
            {
                pgConv.AddText(string.Format(
                    Properties.ResourceEstimationReport.ConversionWithResidualSurface,
                    resourceKeyEstimationType, nrUsed));
            }
        }

        /// <summary>
        /// Writes the matching page: a heading, a block naming both containers and coordinate
        /// systems, a two-row summary table, and a point table with one row per matched coordinate
        /// from MatchedCoordinatesView.
        /// </summary>
        private static void CreateMatchingPage(
            IGTServiceProvider serviceProvider,
            Document document,
            EstimationSection eSection)
        {
            Section section = document.LastSection;
            Paragraph pgLast = section.LastParagraph;

            var pgSummary = section.AddParagraph();
            pgSummary.Format.Font.Size = 16;
            pgSummary.AddText(Properties.ResourceEstimationReport.MatchingHeader);
            pgSummary.AddLineBreak();
            pgSummary.Format.SpaceAfter = "1cm";

            var pgMatch = section.AddParagraph();
            // The resource string receives the from-container name first and the to-container name
            // second.
            string fileInfo = string.Format(Properties.ResourceEstimationReport.SectionMatchingFileInfo,
                eSection.Match.FromContainerName, eSection.Match.ToContainerName);
            pgMatch.AddText(fileInfo);
            pgMatch.AddLineBreak();
            pgMatch.AddText(Properties.ResourceKeys.FromSystem + ": " + eSection.Match.FromCoordinateSystem.Name);
            pgMatch.AddLineBreak();
            pgMatch.AddText(Properties.ResourceKeys.ToSystem + ": " + eSection.Match.ToCoordinateSystem.Name);
            pgMatch.AddLineBreak();
            pgMatch.AddText(Properties.ResourceEstimationReport.X_MeansUsedMatch);
            pgMatch.AddLineBreak();
            pgMatch.AddLineBreak();

            // Three columns of 3 + 6.5 + 6.5 = 16 cm. The first column is left empty in both rows,
            // and the other two hold the from and to side.
            Table table = new Table();
            table.Borders.Color = MigraDoc.DocumentObjectModel.Colors.Black;

            // Columns
            table.AddColumn(Unit.FromCentimeter(3)).Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn(Unit.FromCentimeter(6.5)).Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn(Unit.FromCentimeter(6.5)).Format.Alignment = ParagraphAlignment.Center;

            // File names
            var row = table.AddRow();
            row.Shading.Color = MigraDoc.DocumentObjectModel.Colors.LightGray;
            row.Borders.Color = MigraDoc.DocumentObjectModel.Colors.DarkGray;

            // Cells[0] gets no paragraph in either gray row, so the 3 cm first column stays blank
            // as a spacer.
            var cell = row.Cells[1];
            cell.AddParagraph(eSection.Match.FromContainerName);

            cell = row.Cells[2];
            cell.AddParagraph(eSection.Match.ToContainerName);

            // Systems
            row = table.AddRow();
            row.Shading.Color = MigraDoc.DocumentObjectModel.Colors.LightGray;
            row.Borders.Color = MigraDoc.DocumentObjectModel.Colors.DarkGray;
            cell = row.Cells[1];
            cell.AddParagraph(eSection.Match.FromCoordinateSystem.Name);

            cell = row.Cells[2];
            cell.AddParagraph(eSection.Match.ToCoordinateSystem.Name);

            section.Add(table);

            // Table
            Table tablePoints = new Table();
            // Seven columns: name, from-used flag, two from coordinates, to-used flag, two to
            // coordinates. Widths are 3 + 0.5 + 3 + 3 + 0.5 + 3 + 3 = 16 cm. The 0.5 cm columns
            // hold only an "x".
            tablePoints.Borders.Color = MigraDoc.DocumentObjectModel.Colors.Black;

            // Name, From: x, y|x, y,To: x, y|x, y
            tablePoints.AddColumn(Unit.FromCentimeter(3));
            tablePoints.AddColumn(Unit.FromCentimeter(0.5));
            tablePoints.AddColumn(Unit.FromCentimeter(3));
            tablePoints.AddColumn(Unit.FromCentimeter(3));
            tablePoints.AddColumn(Unit.FromCentimeter(0.5));
            tablePoints.AddColumn(Unit.FromCentimeter(3));
            tablePoints.AddColumn(Unit.FromCentimeter(3));

            // Heading
            row = tablePoints.AddRow();
            row.Shading.Color = MigraDoc.DocumentObjectModel.Colors.LightGray;
            row.Borders.Color = MigraDoc.DocumentObjectModel.Colors.DarkGray;
            // HeadingFormat marks this row as a table heading, which MigraDoc repeats at the top
            // of each page when the point table spans several pages.
            row.HeadingFormat = true;

            cell = row.Cells[0];
            cell.AddParagraph(Properties.ResourceKeys.Name);

            cell = row.Cells[1];
            cell.AddParagraph("");

            cell = row.Cells[2];
            cell.AddParagraph("Northing (m)");

            cell = row.Cells[3];
            cell.AddParagraph("Easting (m)");

            cell = row.Cells[4];
            cell.AddParagraph("");

            cell = row.Cells[5];
            cell.AddParagraph("Northing (m)");

            cell = row.Cells[6];
            cell.AddParagraph("Easting (m)");

            // Iterates the view, not an underlying list, so the row order and the set of rows are
            // whatever MatchedCoordinatesView currently exposes.
            foreach (MatchedCoordinate match in eSection.Match.MatchedCoordinatesView)
            {
                // Add matching
                row = tablePoints.AddRow();
                row.Borders.Color = MigraDoc.DocumentObjectModel.Colors.DarkGray;

                cell = row.Cells[0];
                // A null or empty name prints the NotUsed text in the name cell instead of leaving
                // it blank.
                if (match.Name != null && match.Name.Length != 0)
                {
                    cell.AddParagraph(match.Name);
                }
                else
                {
                    cell.AddParagraph(Properties.ResourceKeys.NotUsed);
                }

                // With no from coordinate, both from coordinate cells show NotUsed and the flag
                // cell stays empty. The to side below works the same way for cells 4 to 6.
                if (match.FromCoordinate != null)
                {
                    cell = row.Cells[1];
                    // The flag column gets an "x" only for a used coordinate. An unused one leaves
                    // the cell empty while its coordinates are still printed.
                    if (match.FromCoordinate.Used)
                        cell.AddParagraph("x");

                    cell = row.Cells[2];
                    // StrX goes into column 2 and StrY into column 3, under the heading cells set
                    // above. The to side places them in columns 5 and 6.
                    cell.AddParagraph(match.FromCoordinate.StrX);

                    cell = row.Cells[3];
                    cell.AddParagraph(match.FromCoordinate.StrY);
                }
                else
                {
                    cell = row.Cells[2];
                    cell.AddParagraph(Properties.ResourceKeys.NotUsed);

                    cell = row.Cells[3];
                    cell.AddParagraph(Properties.ResourceKeys.NotUsed);
                }

                // Mirrors the from side: cell 4 for the flag, 5 and 6 for the values, and NotUsed
                // in 5 and 6 when the to coordinate is missing.
                if (match.ToCoordinate != null)
                {
                    cell = row.Cells[4];
                    if (match.ToCoordinate.Used)
                        cell.AddParagraph("x");

                    cell = row.Cells[5];
                    cell.AddParagraph(match.ToCoordinate.StrX);

                    cell = row.Cells[6];
                    cell.AddParagraph(match.ToCoordinate.StrY);
                }
                else
                {
                    cell = row.Cells[5];
                    cell.AddParagraph(Properties.ResourceKeys.NotUsed);

                    cell = row.Cells[6];
                    cell.AddParagraph(Properties.ResourceKeys.NotUsed);
                }
            }

            section.Add(tablePoints);
        }

        /// <summary>
        /// Adds a borderless legend table explaining each column label of the residual tables,
        /// followed by a shaded sample cell that explains the warning color and states the current
        /// threshold.
        /// </summary>
        private static void CreateResidualColumnInfo(
            IGTServiceProvider serviceProvider,
            Section section)
        {
            var table = new Table();
            // Widths 2.8 + 0.2 + 13 = 16 cm: label, a "-" separator, then the explanation text.
            table.AddColumn(Unit.FromCentimeter(2.8));
            table.AddColumn(Unit.FromCentimeter(0.2));
            table.AddColumn(Unit.FromCentimeter(13));
            var row = table.AddRow();
            row.Cells[0].AddParagraph(Properties.ResourceKeys.Name);
            row.Cells[1].AddParagraph("-");
            row.Cells[2].AddParagraph(Properties.ResourceKeys.EstimationNameToolTip);
            row = table.AddRow();
            row.Cells[0].AddParagraph("x");
            row.Cells[1].AddParagraph("-");
            row.Cells[2].AddParagraph(Properties.ResourceKeys.EstimationUsedInResult);
            row = table.AddRow();
            row.Cells[0].AddParagraph(Properties.ResourceKeys.EstimationVx);
            row.Cells[1].AddParagraph("-");
            row.Cells[2].AddParagraph(Properties.ResourceKeys.EstimationVxToolTip);
            row = table.AddRow();
            row.Cells[0].AddParagraph(Properties.ResourceKeys.EstimationVy);
            row.Cells[1].AddParagraph("-");
            row.Cells[2].AddParagraph(Properties.ResourceKeys.EstimationVyToolTip);
            row = table.AddRow();
            row.Cells[0].AddParagraph(Properties.ResourceKeys.EstimationResidual);
            row.Cells[1].AddParagraph("-");
            row.Cells[2].AddParagraph(Properties.ResourceKeys.EstimationResidualToolTip);
            row = table.AddRow();
            row.Cells[0].AddParagraph(Properties.ResourceKeys.EstimationPositionalUncertainty);
            row.Cells[1].AddParagraph("-");
            row.Cells[2].AddParagraph(Properties.ResourceKeys.EstimationPositionalUncertaintyToolTip);
            row = table.AddRow();
            row.Cells[0].AddParagraph(Properties.ResourceKeys.EstimationNormalizedResidual);
            row.Cells[1].AddParagraph("-");
            row.Cells[2].AddParagraph(Properties.ResourceKeys.EstimationNormalizedResidualToolTip);
            // The first added row stays empty as a spacer before the warning row. The second row
            // holds the warning explanation.
            row = table.AddRow();
            row = table.AddRow();
            var cell = row.Cells[0];
            // Shades an empty cell as a color swatch. It uses the same RGB value that the residual
            // tables use for rows above the normalized-residual threshold.
            cell.Format.Shading.Color = new MigraDoc.DocumentObjectModel.Color(217, 138, 129);
            cell.AddParagraph();
            row.Cells[1].AddParagraph("-");
            // The threshold comes from user settings, so the legend states whatever limit the
            // residual tables below compare against.
            row.Cells[2].AddParagraph(string.Format(Properties.ResourceKeys.EstimationNormalizedResidualWarning,
                serviceProvider.Settings.UserSettings.EstimationPlaneNormalizedResidualsWarning));
            // A trailing empty row leaves a gap after the legend before the next paragraph.
            row = table.AddRow();
            section.Add(table);
        }

        /// <summary>
        /// Fills one row of the maximum-values table with the largest residual length among used,
        /// non-null results. hasWarning reports that result's warning flag, so the caller can shade
        /// the row.
        /// </summary>
        private static void AddMaxResidual(
           Row row,
           EstimationSection eSection,
           out bool hasWarning)
        {
            row.Cells[0].AddParagraph(Properties.ResourceKeys.EstimationResidual);
            double maxValue = 0.0;
            int maxIndex = 0;
            string maxString = "";
            string name = "";
            // valueIndex counts every entry from 1, null and unused ones included, so the printed
            // index is the 1-based position in ResultCoordinates.
            int valueIndex = 1;
            bool hasWarningInner = false;
            foreach (var v in eSection.Results.ResultCoordinates)
            {
                // The comparison is strict and starts at 0.0. Ties keep the earliest entry, and a
                // zero length is never chosen. Example: lengths 0.02, 0.05, null, 0.05 select
                // index 2. If nothing qualifies, the value and name cells stay empty, the index
                // prints 0 and hasWarning is false.
                if (v != null && v.Used && v.Result.Length > maxValue)
                {
                    maxIndex = valueIndex;
                    maxValue = v.Result.Length;
                    maxString = v.Result.StrLength;
                    name = v.Name;
                    // The warning flag is taken from the same entry that wins, so the caller's
                    // shading follows the displayed maximum, not any other entry.
                    hasWarningInner = v.Result.HasWarning;
                }

                valueIndex++;
            }

            hasWarning = hasWarningInner;
            row.Cells[1].AddParagraph(maxString);
            row.Cells[2].AddParagraph(name);
            row.Cells[3].AddParagraph(maxIndex.ToString());
        }

        /// <summary>
        /// Same selection as AddMaxResidual but on VX compared by absolute value. For example, VX
        /// values 0.03 and -0.04 select the second one, and its StrVX text keeps the minus sign.
        /// </summary>
        private static void AddMaxVx(
           Row row,
           EstimationSection eSection,
           out bool hasWarning)
        {
            row.Cells[0].AddParagraph(Properties.ResourceKeys.EstimationVx);
            double maxValue = 0.0;
            int maxIndex = 0;
            string maxString = "";
            string name = "";
            int valueIndex = 1;
            bool hasWarningInner = false;
            foreach (var v in eSection.Results.ResultCoordinates)
            {
                // Abs is System.Math.Abs through the static using, so negative and positive
                // deviations compete on size only.
                if (v != null && v.Used && Abs(v.Result.VX) > maxValue)
                {
                    maxIndex = valueIndex;
                    maxValue = Abs(v.Result.VX);
                    maxString = v.Result.StrVX;
                    name = v.Name;
                    hasWarningInner = v.Result.HasWarning;
                }

                valueIndex++;
            }

            hasWarning = hasWarningInner;
            row.Cells[1].AddParagraph(maxString);
            row.Cells[2].AddParagraph(name);
            row.Cells[3].AddParagraph(maxIndex.ToString());
        }

        /// <summary>
        /// Same selection as AddMaxVx, applied to VY: the largest absolute VY among used, non-null
        /// entries, ties keeping the earliest, index 0 when none qualifies.
        /// </summary>
        private static void AddMaxVy(
           Row row,
           EstimationSection eSection,
           out bool hasWarning)
        {
            row.Cells[0].AddParagraph(Properties.ResourceKeys.EstimationVy);
            double maxValue = 0.0;
            int maxIndex = 0;
            string maxString = "";
            string name = "";
            int valueIndex = 1;
            bool hasWarningInner = false;
            foreach (var v in eSection.Results.ResultCoordinates)
            {
                if (v != null && v.Used && Abs(v.Result.VY) > maxValue)
                {
                    maxIndex = valueIndex;
                    maxValue = Abs(v.Result.VY);
                    maxString = v.Result.StrVY;
                    name = v.Name;
                    hasWarningInner = v.Result.HasWarning;
                }

                valueIndex++;
            }

            hasWarning = hasWarningInner;
            row.Cells[1].AddParagraph(maxString);
            row.Cells[2].AddParagraph(name);
            row.Cells[3].AddParagraph(maxIndex.ToString());
        }

        /// <summary>
        /// Writes two sentences: how many coordinates were used out of those matched, and how many
        /// normalized-residual warnings exceed the configured threshold.
        /// </summary>
        private static void CreateResidualStatistics(
            IGTServiceProvider serviceProvider,
            Section section,
            EstimationSection eSection)
        {
            var paragraphInfo = section.AddParagraph();
            paragraphInfo.Format.Font.Size = 10;
            paragraphInfo.Format.SpaceAfter = "0.5cm";
            paragraphInfo.AddText(
                string.Format(Properties.ResourceEstimationReport.ResidualStatistics1,
                    eSection.Results.EstimationInfo.NrUsed, eSection.Results.EstimationInfo.NrMatched));
            paragraphInfo.AddLineBreak();

            int num = eSection.Results.EstimationInfo.NrNormalizedResidualWarnings;
            // Example: 0 warnings gives the Plural2 text in place of the number and an empty
            // suffix. 1 gives "1" with no suffix. 3 gives "3" with the Plural1 suffix.
            string plural = num > 1 ? Properties.ResourceEstimationReport.Plural1 : "";
            string numStr = num == 0 ? Properties.ResourceEstimationReport.Plural2 : num.ToString();
            // The threshold from user settings is passed as the third argument, so the sentence
            // shows the same limit the residual table uses for shading.
            double w = serviceProvider.Settings.UserSettings.EstimationPlaneNormalizedResidualsWarning;
            paragraphInfo.AddText(
                string.Format(Properties.ResourceEstimationReport.ResidualStatistics2, numStr, plural, w));
            paragraphInfo.AddLineBreak();
        }

        /// <summary>
        /// Adds a four-column, 12 cm table with three rows: the largest residual length, the
        /// largest absolute VX and the largest absolute VY. Each row shows the value, point name
        /// and list position.
        /// </summary>
        private static void CreateResidualMaxValues(
            IGTServiceProvider serviceProvider,
            Section section,
            EstimationSection eSection)
        {
            var paragraphInfo = section.AddParagraph();
            paragraphInfo.Format.Font.Size = 10;
            paragraphInfo.AddText(Properties.ResourceEstimationReport.ResidualMaxValuesListDescription);

            paragraphInfo.AddLineBreak();
            var table = new Table();
            table.Borders.Color = MigraDoc.DocumentObjectModel.Colors.Black;
            table.AddColumn(Unit.FromCentimeter(3));
            table.AddColumn(Unit.FromCentimeter(3));
            table.AddColumn(Unit.FromCentimeter(3));
            table.AddColumn(Unit.FromCentimeter(3));
            var row = table.AddRow();
            row.Shading.Color = MigraDoc.DocumentObjectModel.Colors.LightGray;
            row.Borders.Color = MigraDoc.DocumentObjectModel.Colors.DarkGray;
            // The heading row's first cell is deliberately empty, because each data row's first
            // cell holds its row label, filled by the AddMax helpers.
            row.HeadingFormat = true;
            row.Cells[0].AddParagraph();
            row.Cells[1].AddParagraph(Properties.ResourceKeys.Value);
            row.Cells[2].AddParagraph(Properties.ResourceKeys.Name);
            row.Cells[3].AddParagraph(Properties.ResourceEstimationReport.NumberInList);

            row = table.AddRow();
            // Each AddMax call reuses hasWarning. A row is shaded only when the entry chosen for
            // that row carries a warning.
            AddMaxResidual(row, eSection, out bool hasWarning);
            if (hasWarning)
                row.Shading.Color = new MigraDoc.DocumentObjectModel.Color(217, 138, 129);

            row = table.AddRow();
            AddMaxVx(row, eSection, out hasWarning);
            if (hasWarning)
                row.Shading.Color = new MigraDoc.DocumentObjectModel.Color(217, 138, 129);

            row = table.AddRow();
            AddMaxVy(row, eSection, out hasWarning);
            if (hasWarning)
                row.Shading.Color = new MigraDoc.DocumentObjectModel.Color(217, 138, 129);

            section.Add(table);
        }

        /// <summary>
        /// Lists every used, non-null result whose HasWarning is set, sorted by normalized residual
        /// from largest to smallest. Each row is shaded and shows the result's 1-based position in
        /// ResultCoordinates.
        /// </summary>
        private static void CreateResidualWarningList(
            IGTServiceProvider serviceProvider,
            Section section,
            EstimationSection eSection)
        {
            var paragraphInfo = section.AddParagraph();
            paragraphInfo.Format.Font.Size = 10;
            paragraphInfo.Format.SpaceBefore = "0.5cm";
            paragraphInfo.AddText(
                string.Format(Properties.ResourceEstimationReport.ResidualWarningList,
                    serviceProvider.Settings.UserSettings.EstimationPlaneNormalizedResidualsWarning));

            paragraphInfo.AddLineBreak();
            var table = new Table();
            table.Borders.Color = MigraDoc.DocumentObjectModel.Colors.Black;
            table.AddColumn(Unit.FromCentimeter(3));
            table.AddColumn(Unit.FromCentimeter(3));
            table.AddColumn(Unit.FromCentimeter(3));
            table.AddColumn(Unit.FromCentimeter(3));
            var row = table.AddRow();
            row.Shading.Color = MigraDoc.DocumentObjectModel.Colors.LightGray;
            row.Borders.Color = MigraDoc.DocumentObjectModel.Colors.DarkGray;
            row.HeadingFormat = true;
            row.Cells[0].AddParagraph(Properties.ResourceKeys.Name);
            row.Cells[1].AddParagraph(Properties.ResourceKeys.EstimationResidual);
            row.Cells[2].AddParagraph(Properties.ResourceKeys.EstimationNormalizedResidualShort);
            row.Cells[3].AddParagraph(Properties.ResourceEstimationReport.NumberInList);

            // The counter advances for every entry, nulls and unused ones included, so the printed
            // number matches the index the AddMax helpers print for the same entry.
            int valueIndex = 1;
            List<Tuple<ResultCoordinate, int>> warningsWithIndex =
                new List<Tuple<ResultCoordinate, int>>();
            foreach (var v in eSection.Results.ResultCoordinates)
            {
                if (v != null && v.Used && v.Result.HasWarning)
                {
                    warningsWithIndex.Add(Tuple.Create(v, valueIndex));
                }

                valueIndex++;
            }

            // The query orderby is a stable sort, so warnings with equal normalized residuals keep
            // their original list order.
            var warningsWithIndexSorted =
                    (from i in warningsWithIndex
                     orderby i.Item1.Result.NormalizedResidual descending
                     select i).ToList();

            foreach (var v in warningsWithIndexSorted)
            {
                var row2 = table.AddRow();
                // Every row in this table is a warning, so each one gets the warning shading
                // without a further check.
                row2.Shading.Color = new MigraDoc.DocumentObjectModel.Color(217, 138, 129);
                row2.Cells[0].AddParagraph(v.Item1.Name);
                row2.Cells[1].AddParagraph(v.Item1.Result.StrLength);
                row2.Cells[2].AddParagraph(v.Item1.Result.NormalizedResidualStr);
                row2.Cells[3].AddParagraph(v.Item2.ToString());
            }

            section.Add(table);
        }

        /// <summary>
        /// Writes the residual page in this order: heading, statistics text, column legend,
        /// maximum-values table, the optional warning list, then the full residual table with one
        /// row per non-null result.
        /// </summary>
        private static void CreateResidualPage(
            IGTServiceProvider serviceProvider,
            Document document,
            EstimationSection eSection)
        {
            Section section = document.LastSection;
            Paragraph pgLast = section.LastParagraph;

            var pgSummary = section.AddParagraph();
            pgSummary.Format.Font.Size = 16;
            pgSummary.AddText(Properties.ResourceEstimationReport.ResidualHeader);
            pgSummary.AddLineBreak();
            pgSummary.Format.SpaceAfter = "1cm";

            CreateResidualStatistics(serviceProvider, section, eSection);

            CreateResidualColumnInfo(serviceProvider, section);

            CreateResidualMaxValues(serviceProvider, section, eSection);

            // The warning list is added only when the estimation reports at least one
            // normalized-residual warning, so a clean estimation has no empty warning table.
            if (eSection.Results.EstimationInfo.NrNormalizedResidualWarnings > 0)
            {
                CreateResidualWarningList(serviceProvider, section, eSection);
            }

            // Residual values
            var paragraphTable = section.AddParagraph();
            paragraphTable.Format.Font.Size = 10;
            paragraphTable.AddText(Properties.ResourceEstimationReport.ResidualListDescription);
            paragraphTable.AddLineBreak();
            paragraphTable.Format.SpaceBefore = "0.5cm";

            // Seven columns of 3 + 0.5 + 5 × 2.5 = 16 cm: name, used flag, residual length, VX,
            // VY, positional uncertainty and normalized residual.
            Table table = new Table();
            table.Borders.Color = MigraDoc.DocumentObjectModel.Colors.Black;

            // Name, Used residure Vx Vy latitude longitude
            var columnWidth = 2.5;
            table.AddColumn(Unit.FromCentimeter(3));
            table.AddColumn(Unit.FromCentimeter(0.5));
            table.AddColumn(Unit.FromCentimeter(columnWidth));
            table.AddColumn(Unit.FromCentimeter(columnWidth));
            table.AddColumn(Unit.FromCentimeter(columnWidth));
            table.AddColumn(Unit.FromCentimeter(columnWidth));
            table.AddColumn(Unit.FromCentimeter(columnWidth));

            // Heading
            var row = table.AddRow();
            row.Shading.Color = MigraDoc.DocumentObjectModel.Colors.LightGray;
            row.Borders.Color = MigraDoc.DocumentObjectModel.Colors.DarkGray;
            row.HeadingFormat = true;

            var cell = row.Cells[0];
            cell.AddParagraph(Properties.ResourceKeys.Name);

            cell = row.Cells[1];
            cell.AddParagraph("");

            cell = row.Cells[2];
            cell.AddParagraph(Properties.ResourceKeys.EstimationResidual);

            cell = row.Cells[3];
            cell.AddParagraph(Properties.ResourceKeys.EstimationVx);

            cell = row.Cells[4];
            cell.AddParagraph(Properties.ResourceKeys.EstimationVy);

            cell = row.Cells[5];
            cell.AddParagraph(Properties.ResourceKeys.EstimationPositionalUncertainty);

            cell = row.Cells[6];
            cell.AddParagraph(Properties.ResourceKeys.EstimationNormalizedResidualShort);

            // Null entries are skipped without a row, while unused entries still get a row that
            // holds only the name.
            foreach (var v in eSection.Results.ResultCoordinates)
            {
                if (v == null)
                    continue;

                row = table.AddRow();
                row.Borders.Color = MigraDoc.DocumentObjectModel.Colors.DarkGray;

                if (v.Used)
                {
                    // Shading compares the normalized residual to the settings threshold with a
                    // strict greater-than. A value equal to the threshold is not shaded. The
                    // warning list above uses the result's own HasWarning flag instead.
                    if (v.Result.NormalizedResidual >
                        serviceProvider.Settings.UserSettings.EstimationPlaneNormalizedResidualsWarning)
                    {
                        row.Shading.Color = new MigraDoc.DocumentObjectModel.Color(217, 138, 129);
                    }

                    // All result columns, including the "x" flag, are filled only for used
                    // entries, so an unused row stays blank apart from its name.
                    cell = row.Cells[1];
                    cell.AddParagraph("x");

                    cell = row.Cells[2];
                    cell.AddParagraph(v.Result.StrLength);

                    cell = row.Cells[3];
                    cell.AddParagraph(v.Result.StrVX);

                    cell = row.Cells[4];
                    cell.AddParagraph(v.Result.StrVY);

                    cell = row.Cells[5];
                    cell.AddParagraph(v.Result.StdUncertaintyStr);

                    cell = row.Cells[6];
                    cell.AddParagraph(v.Result.NormalizedResidualStr);
                }

                // The name cell is filled after the others. Cells are addressed by index, so the
                // order of filling does not change the layout. A null or empty name shows NotUsed.
                cell = row.Cells[0];
                if (!string.IsNullOrEmpty(v.Name))
                {
                    cell.AddParagraph(v.Name);
                }
                else
                {
                    cell.AddParagraph(Properties.ResourceKeys.NotUsed);
                }
            }

            section.Add(table);
        }

        /// <summary>
        /// Builds a MigraDoc image name that embeds the bytes inline after the "base64:" prefix, so
        /// an image can be passed as data without a file on disk.
        /// </summary>
        private static string MigraDocFilenameFromByteArray(byte[] image)
        {
            return "base64:" + Convert.ToBase64String(image);
        }

        /// <summary>
        /// Writes the summary's parameter block: a heading naming the estimation type and its
        /// number of unknowns, the estimated parameters with their standard uncertainties, then the
        /// maximum residual, standard uncertainty of unit weight and used-point count.
        /// </summary>
        private static void AddEstimatedParameters(
            IGTServiceProvider serviceProvider,
            Section section,
            EstimationSection eSection)
        {
            var pgInfoHead = section.AddParagraph();
            pgInfoHead.Format.Alignment = ParagraphAlignment.Left;
            pgInfoHead.Format.Font.Size = 16;

            var info = eSection.Results.EstimationInfo;

            // The heading reads the type from info.EstimationType, while the branches below test
            // eSection.Results.EstimationType.
            string resourceKeyEstimationType =
                Properties.ResourceKeys.ResourceManager.GetString(info.EstimationType.ToString());
            pgInfoHead.AddText(string.Format(
                Properties.ResourceEstimationReport.EstimatedParameters, resourceKeyEstimationType, info.NrUnknowns));
            pgInfoHead.AddLineBreak();
            pgInfoHead.AddLineBreak();

            var pgInfo = section.AddParagraph();
            pgInfo.Format.Font.Size = 16;
            pgInfo.Format.SpaceAfter = "1cm";
            // Identity prints only the NoEstimation text. Every other type starts with the x and y
            // translations in metres.
            if (eSection.Results.EstimationType == EstimateParameters.EstimationType.Identity)
            {
                pgInfo.AddText(Properties.ResourceKeys.NoEstimation);
            }
            else
            {
                pgInfo.AddText(Properties.ResourceKeys.Translation +
                               " x = " + info.TranslationXStr + " ± " + info.TranslationXStdUnStr + " (m)");
                pgInfo.AddLineBreak();
                pgInfo.AddText(Properties.ResourceKeys.Translation +
                               " y = " + info.TranslationYStr + " ± " + info.TranslationYStdUnStr + " (m)");
                pgInfo.AddLineBreak();

                // Rotation is printed for every type except Identity and Translation, so for
                // example Unitary shows translation and rotation only.
                if (eSection.Results.EstimationType != EstimateParameters.EstimationType.Translation)
                {
                    pgInfo.AddText(Properties.ResourceKeys.Rotation +
                                   " = " + info.RotationStr + " ± " + info.RotationStdUnStr + " (deg)");
                    pgInfo.AddLineBreak();
                }

                // Helmert adds one scale. Affine adds the affinity angle and separate X and Y
                // scales. Any other type adds nothing more.
                if (eSection.Results.EstimationType == EstimateParameters.EstimationType.Helmert)
                {
                    pgInfo.AddText(Properties.ResourceKeys.Scale +
                                   " = " + info.ScaleXStr + " ± " + info.ScaleXStdUnStr);
                    pgInfo.AddLineBreak();
                }
                else if (eSection.Results.EstimationType == EstimateParameters.EstimationType.Affine)
                {
                    pgInfo.AddText(Properties.ResourceKeys.Affinity +
                                   " = " + info.Affinity + " ± " + info.AffinityStdUnStr + " (deg)");
                    pgInfo.AddLineBreak();

                    pgInfo.AddText(Properties.ResourceKeys.Scale +
                                   "X = " + info.ScaleXStr + " ± " + info.ScaleXStdUnStr);
                    pgInfo.AddLineBreak();

                    pgInfo.AddText(Properties.ResourceKeys.Scale +
                                   "Y = " + info.ScaleYStr + " ± " + info.ScaleYStdUnStr);
                    pgInfo.AddLineBreak();
                }
            }

            // These closing lines are written for every type, Identity included, after one blank
            // line.
            pgInfo.AddLineBreak();
            pgInfo.AddText(Properties.ResourceKeys.MaxResidual + " = " + info.MaxLengthStr + " (m)");
            pgInfo.AddLineBreak();
            pgInfo.AddText(Properties.ResourceKeys.StdUncertUnitWeight + " = " + info.StandardUncertaintyStr + " (m)");
            pgInfo.AddLineBreak();
            pgInfo.AddText(Properties.ResourceEstimationReport.SummaryNrUsedCoordinates +
                           " = " + info.NrUsed);
            pgInfo.AddLineBreak();
        }

        /// <summary>
        /// Writes the summary page: heading, estimated-parameter block, a page break, then two map
        /// images rendered from the map handler. It reads MapHandler, which only the summary entry
        /// sets.
        /// </summary>
        private static void CreateSummaryPage(
            IGTServiceProvider serviceProvider,
            Document document,
            EstimationSection eSection)
        {
            Section section = document.LastSection;
            Paragraph pgLast = section.LastParagraph;

            var map = eSection.MapHandler;

            // The maps are rendered at scale × 1024 by scale × 768, which is 2048 × 1536 pixels
            // for a scale of 2.
            double scale = 2.0;
            double x = scale * 1024;
            double y = scale * 768;
            // Two renderings of the same map that differ only in the two flags passed to
            // PrintToImage. The results are held as PNG-named byte arrays for the two images
            // below.
            byte[] vectorByteArray = map.PrintToImage((int)x, (int)y, true, true);
            byte[] heatMapByteArray = map.PrintToImage((int)x, (int)y, false, false);
            // FromBinary takes a delegate, and each lambda captures its own array. The names
            // "map1.png" and "map2.png" keep the two images apart.
            var fileName = ImageSource.FromBinary("map1.png", () => vectorByteArray);
            var fileName2 = ImageSource.FromBinary("map2.png", () => heatMapByteArray);

            var pgSummary = section.AddParagraph();
            pgSummary.Format.Font.Size = 16;
            pgSummary.AddText(Properties.ResourceEstimationReport.SummaryHeader);
            pgSummary.AddLineBreak();
            pgSummary.Format.SpaceAfter = "1cm";

            AddEstimatedParameters(serviceProvider, section, eSection);

            // The page break keeps both maps off the parameter page, so they start on a new page
            // under their own headings.
            section.AddPageBreak();

            var pgImage1Header = section.AddParagraph();
            pgImage1Header.AddText(Properties.ResourceEstimationReport.SummaryImage1Header);
            var image = pgImage1Header.AddImage(fileName);
            // 0.55 / 2 = 0.275. The 2048-pixel-wide image is drawn at the same page size a
            // 1024-pixel image would have at a scale of 0.55, which gives sharper output without a
            // larger picture. Changing scale keeps the printed size the same.
            image.ScaleHeight = 0.55 / scale;
            image.ScaleWidth = 0.55 / scale;

            var pgImage2Header = section.AddParagraph();
            pgImage2Header.AddText(Properties.ResourceEstimationReport.SummaryImage2Header);
            var image2 = pgImage2Header.AddImage(fileName2);
            image2.ScaleHeight = 0.55 / scale;
            image2.ScaleWidth = 0.55 / scale;
        }

        /// <summary>
        /// Adds one row showing the matrix form [xt; yt] = [a1 a2; a3 a4] • [xf; yf] + [a5; a6].
        /// The table needs at least seven columns. The left and right borders on the value cells
        /// draw the bracket lines.
        /// </summary>
        private static void WriteMatrix(Table table, double[]? values)
        {
            var row = table.AddRow();

            // x_t y_t
            var cell = row.Cells[0];
            cell.Borders.Left.Color = MigraDoc.DocumentObjectModel.Colors.Black;
            cell.Borders.Right.Color = MigraDoc.DocumentObjectModel.Colors.Black;
            var pg = cell.AddParagraph();
            pg.AddText("x");
            pg.AddFormattedText("t").Subscript = true;
            pg.AddLineBreak();
            pg.AddText("y");
            pg.AddFormattedText("t").Subscript = true;

            //=
            cell = row.Cells[1];
            cell.Borders.Right.Color = MigraDoc.DocumentObjectModel.Colors.Black;
            cell.VerticalAlignment = VerticalAlignment.Center;
            pg = cell.AddParagraph("=");

            // a1 a2
            // a3 a4
            cell = row.Cells[2];
            cell.Borders.Left.Color = MigraDoc.DocumentObjectModel.Colors.Black;
            cell.Borders.Right.Color = MigraDoc.DocumentObjectModel.Colors.Black;
            pg = cell.AddParagraph();
            // With null values the matrix shows the symbols a1 to a4. Otherwise values[0] to
            // values[3] are laid out row by row, so a non-null array must have at least six
            // entries.
            if (values == null)
            {
                pg.AddText("a");
                pg.AddFormattedText("1").Subscript = true;
                pg.AddSpace(4);
                pg.AddText("a");
                pg.AddFormattedText("2").Subscript = true;
                pg.AddLineBreak();
                pg.AddText("a");
                pg.AddFormattedText("3").Subscript = true;
                pg.AddSpace(4);
                pg.AddText("a");
                pg.AddFormattedText("4").Subscript = true;
            }
            else
            {
                // values[0] and values[1] form the first matrix row and values[2] and values[3]
                // the second. Example: {1, 0, 0, 1, 5, 7} prints "1 0" over "0 1", and 5 and 7 go
                // in the last cell.
                pg.AddText(values[0].ToString());
                pg.AddSpace(3);
                pg.AddText(values[1].ToString());
                pg.AddLineBreak();
                pg.AddText(values[2].ToString());
                pg.AddSpace(3);
                pg.AddText(values[3].ToString());
            }

            // •
            cell = row.Cells[3];
            cell.Borders.Left.Color = MigraDoc.DocumentObjectModel.Colors.Black;
            cell.Borders.Right.Color = MigraDoc.DocumentObjectModel.Colors.Black;
            cell.VerticalAlignment = VerticalAlignment.Center;
            pg = cell.AddParagraph("•");

            // x_f
            // y_f
            cell = row.Cells[4];
            cell.Borders.Left.Color = MigraDoc.DocumentObjectModel.Colors.Black;
            cell.Borders.Right.Color = MigraDoc.DocumentObjectModel.Colors.Black;
            pg = cell.AddParagraph();
            pg.AddText("x");
            pg.AddFormattedText("f").Subscript = true;
            pg.AddLineBreak();
            pg.AddText("y");
            pg.AddFormattedText("f").Subscript = true;

            // +
            cell = row.Cells[5];
            cell.Borders.Right.Color = MigraDoc.DocumentObjectModel.Colors.Black;
            cell.VerticalAlignment = VerticalAlignment.Center;
            pg = cell.AddParagraph("+");

            // a5
            // a6
            cell = row.Cells[6];
            cell.Borders.Left.Color = MigraDoc.DocumentObjectModel.Colors.Black;
            cell.Borders.Right.Color = MigraDoc.DocumentObjectModel.Colors.Black;
            pg = cell.AddParagraph();
            if (values == null)
            {
                pg.AddText("a");
                pg.AddFormattedText("5").Subscript = true;
                pg.AddLineBreak();
                pg.AddText("a");
                pg.AddFormattedText("6").Subscript = true;
            }
            else
            {
                // values[4] and values[5] are the offsets added to xt and yt, matching a5 and a6
                // in the symbol form.
                pg.AddText(values[4].ToString());
                pg.AddLineBreak();
                pg.AddText(values[5].ToString());
            }
        }

        /// <summary>
        /// Adds two rows in the written-out form xt = a1 xf + a2 yf + a5 and yt = a3 xf + a4 yf +
        /// a6. With null values the symbols are printed. Otherwise the values[0..5] indexes are the
        /// same as in WriteMatrix.
        /// </summary>
        private static void WriteCalc(Table table, double[]? values)
        {
            // The row has seven cells in this order: target symbol, "=", coefficient with xf, "+",
            // coefficient with yf, "+", offset. This matches the seven columns set up in
            // AddEstimatedParametersMatrixForm.
            var row = table.AddRow();

            // x_t
            var pg = row.Cells[0].AddParagraph();
            pg.AddText("x");
            pg.AddFormattedText("t").Subscript = true;

            // =
            pg = row.Cells[1].AddParagraph();
            pg.AddText("=");

            // a1 * x_f
            pg = row.Cells[2].AddParagraph();

            // A non-null array prints the number in place of the subscripted symbol. The xf after
            // it is added in both cases.
            if (values != null) pg.AddText(values[0].ToString());
            else {
                pg.AddText("a");
                pg.AddFormattedText("1").Subscript = true;
            }

            pg.AddSpace(1);
            pg.AddText("x");
            pg.AddFormattedText("f").Subscript = true;

            // +
            pg = row.Cells[3].AddParagraph();
            pg.AddText("+");

            // a2 * y_f
            pg = row.Cells[4].AddParagraph();
            if (values != null) pg.AddText(values[1].ToString());
            else {
                pg.AddText("a");
                pg.AddFormattedText("2").Subscript = true;
            }

            pg.AddSpace(1);
            pg.AddText("y");
            pg.AddFormattedText("f").Subscript = true;

            // +
            pg = row.Cells[5].AddParagraph();
            pg.AddText("+");

            // a5
            pg = row.Cells[6].AddParagraph();
            if (values != null) pg.AddText(values[4].ToString());
            else {
                pg.AddText("a");
                pg.AddFormattedText("5").Subscript = true;
            }
            
            // The second row repeats the layout for yt with a3, a4 and a6, read from values[2],
            // values[3] and values[5].
            row = table.AddRow();

            // y_t
            pg = row.Cells[0].AddParagraph();
            pg.AddText("y");
            pg.AddFormattedText("t").Subscript = true;

            // =
            pg = row.Cells[1].AddParagraph();
            pg.AddText("=");

            // a3 * x_f
            pg = row.Cells[2].AddParagraph();

            if (values != null) pg.AddText(values[2].ToString());
            else {
                pg.AddText("a");
                pg.AddFormattedText("3").Subscript = true;
            }
            pg.AddSpace(1);
            pg.AddText("x");
            pg.AddFormattedText("f").Subscript = true;

            // +
            pg = row.Cells[3].AddParagraph();
            pg.AddText("+");

            // a4 * y_f
            pg = row.Cells[4].AddParagraph();
            if (values != null) pg.AddText(values[3].ToString());
            else {
                pg.AddText("a");
                pg.AddFormattedText("4").Subscript = true;
            }
            
            pg.AddSpace(1);
            pg.AddText("y");
            pg.AddFormattedText("f").Subscript = true;

            // +
            pg = row.Cells[5].AddParagraph();
            pg.AddText("+");

            // a6
            pg = row.Cells[6].AddParagraph();
   
            if (values != null) pg.AddText(values[5].ToString());
            else {           
                pg.AddText("a");
                pg.AddFormattedText("6").Subscript = true;
            }
        }

        /// <summary>
        /// Adds the symbolic matrix form and the same relation written out line by line. Both
        /// tables are given null, so only symbols appear here, and the numeric a1 to a6 are written
        /// by EstimatedParametersDescription.
        /// </summary>
        private static void AddEstimatedParametersMatrixForm(
            IGTServiceProvider serviceProvider,
            Section section,
            EstimationSection eSection)
        {
            var info = eSection.Results.EstimationInfo;
            string resourceKeyEstimationType =
                Properties.ResourceKeys.ResourceManager.GetString(info.EstimationType.ToString());

            // Seven narrow columns totalling 0.7 + 0.5 + 1.5 + 0.2 + 0.7 + 0.5 + 0.7 = 4.8 cm, one
            // per cell that WriteMatrix fills.
            var table = new Table();
            table.AddColumn(Unit.FromCentimeter(0.7)).Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn(Unit.FromCentimeter(0.5)).Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn(Unit.FromCentimeter(1.5)).Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn(Unit.FromCentimeter(0.2)).Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn(Unit.FromCentimeter(0.7)).Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn(Unit.FromCentimeter(0.5)).Format.Alignment = ParagraphAlignment.Center;
            table.AddColumn(Unit.FromCentimeter(0.7)).Format.Alignment = ParagraphAlignment.Center;
            // Passing null prints a1 to a6 as symbols, so this table never depends on the length
            // of Transformation.Values.
            WriteMatrix(table, null);
            section.Add(table);

            var pgInfoHead2 = section.AddParagraph();
            pgInfoHead2.Format.Alignment = ParagraphAlignment.Left;
            pgInfoHead2.Format.Font.Size = 10;
            pgInfoHead2.AddText(Properties.ResourceEstimationReport.CanBeWrittenAs);
         
            // The second table totals 0.6 + 0.2 + 1 + 0.1 + 1 + 0.1 + 0.7 = 3.7 cm. The 0.1 cm
            // columns hold only the "+" signs.
            var table2 = new Table();
            table2.AddColumn(Unit.FromCentimeter(0.6)).Format.Alignment = ParagraphAlignment.Center;
            table2.AddColumn(Unit.FromCentimeter(0.2)).Format.Alignment = ParagraphAlignment.Center;
            table2.AddColumn(Unit.FromCentimeter(1)).Format.Alignment = ParagraphAlignment.Center;
            table2.AddColumn(Unit.FromCentimeter(0.1)).Format.Alignment = ParagraphAlignment.Center;
            table2.AddColumn(Unit.FromCentimeter(1)).Format.Alignment = ParagraphAlignment.Center;
            table2.AddColumn(Unit.FromCentimeter(0.1)).Format.Alignment = ParagraphAlignment.Center;
            table2.AddColumn(Unit.FromCentimeter(0.7)).Format.Alignment = ParagraphAlignment.Center;
            WriteCalc(table2, null);
            section.Add(table2);

        }

        /// <summary>
        /// Writes the model formula for the estimation type. Unitary drops the scale m. Affine uses
        /// mx with α for xf and my with α + ß for yf. Translation gives xt = xf + tx. Identity
        /// gives xt = xf. The info parameter is not read.
        /// </summary>
        private static void WriteEstimatedParameterValues(
            EstimationSection eSection,
            Paragraph pgCell,
            EstimationInfo info)
        {
            pgCell.AddText("x"); 
            pgCell.AddFormattedText("t").Subscript = true;
            pgCell.AddText(" = ");

            // Text is appended with no separators, so Helmert yields "xt = mcos(α)xf - msin(α)yf +
            // tx", Unitary the same without "m", and Affine "mx cos(α)xf - my sin(α + ß)yf + tx",
            // with the subscripts rendered.
            var type = eSection.Results.EstimationType;
            // Only the rotating types (every type except Identity and Translation) get the cos and
            // sin terms. The sign pattern is "-" for xt and "+" for yt.
            if (type != EstimateParameters.EstimationType.Identity &&
                type != EstimateParameters.EstimationType.Translation)
            {
                if (type != EstimateParameters.EstimationType.Unitary)
                {
                    pgCell.AddText("m");
                    if (type == EstimateParameters.EstimationType.Affine)
                    {
                        pgCell.AddFormattedText("x").Subscript = true;
                    }
                }
                pgCell.AddText("cos(α)");
                pgCell.AddText("x");
                pgCell.AddFormattedText("f").Subscript = true;
                pgCell.AddText(" - ");
                if (type != EstimateParameters.EstimationType.Unitary)
                {
                    pgCell.AddText("m");
                    if (type == EstimateParameters.EstimationType.Affine)
                    {
                        pgCell.AddFormattedText("y").Subscript = true;
                    }
                }
                if (type == EstimateParameters.EstimationType.Affine)
                {
                    pgCell.AddText("sin(α + ß)");
                }
                else
                {
                    pgCell.AddText("sin(α)");
                }
                pgCell.AddText("y");
                pgCell.AddFormattedText("f").Subscript = true;
            }
            else if (type == EstimateParameters.EstimationType.Translation)
            {
                pgCell.AddText("x");
                pgCell.AddFormattedText("f").Subscript = true;
            }
            // Every type except Identity ends the line with "+ tx". Identity takes the else branch
            // and writes only "xf", which gives xt = xf.
            if (type != EstimateParameters.EstimationType.Identity)
            {
                pgCell.AddText(" + ");
                pgCell.AddText("t");
                pgCell.AddFormattedText("x").Subscript = true;
            }
            else
            {
                pgCell.AddText("x");
                pgCell.AddFormattedText("f").Subscript = true;
            }

            pgCell.AddLineBreak();

            pgCell.AddText("y");
            pgCell.AddFormattedText("t").Subscript = true;
            pgCell.AddText(" = ");

            // The yt line uses the same branches as the xt line, with sin and cos swapped, a "+"
            // between the terms, and ty as the offset.
            if (type != EstimateParameters.EstimationType.Identity &&
                type != EstimateParameters.EstimationType.Translation)
            {
                if (type != EstimateParameters.EstimationType.Unitary)
                {
                    pgCell.AddText("m");
                    if (type == EstimateParameters.EstimationType.Affine)
                    {
                        pgCell.AddFormattedText("x").Subscript = true;
                    }
                }
                pgCell.AddText("sin(α)");
                pgCell.AddText("x");
                pgCell.AddFormattedText("f").Subscript = true;
                pgCell.AddText(" + ");
                if (type != EstimateParameters.EstimationType.Unitary)
                {
                    pgCell.AddText("m");
                    if (type == EstimateParameters.EstimationType.Affine)
                    {
                        pgCell.AddFormattedText("y").Subscript = true;
                    }
                }
                if (type == EstimateParameters.EstimationType.Affine)
                {
                    pgCell.AddText("cos(α + ß)");
                }
                else
                {
                    pgCell.AddText("cos(α)");
                }
                pgCell.AddText("y");
                pgCell.AddFormattedText("f").Subscript = true;
            }
            else if (type == EstimateParameters.EstimationType.Translation)
            {
                pgCell.AddText("y");
                pgCell.AddFormattedText("f").Subscript = true;
            }
            if (type != EstimateParameters.EstimationType.Identity)
            {
                pgCell.AddText(" + ");
                pgCell.AddText("t");
                pgCell.AddFormattedText("y").Subscript = true;
            }
            else
            {
                pgCell.AddText("y");
                pgCell.AddFormattedText("f").Subscript = true;
            }
        }

        /// <summary>
        /// Writes the symbolic transformation formula into one 10 pt paragraph. The estimation info
        /// is fetched but passed on as null, because WriteEstimatedParameterValues does not read
        /// that argument.
        /// </summary>
        private static void AddEstimatedParametersDetailed(
            IGTServiceProvider serviceProvider,
            Section section,
            EstimationSection eSection)
        {
            var pgTransVal = section.AddParagraph();
            pgTransVal.Format.Font.Size = 10;

            var info = eSection.Results.EstimationInfo;
            WriteEstimatedParameterValues(eSection, pgTransVal, null);
        }

        /// <summary>
        /// Explains the symbols xf, yf and xt, yt using the from and to coordinate system names. It
        /// then lists numeric values: named parameters when isMatrixForm is false, and the matrix
        /// entries a1 to a6 when it is true.
        /// </summary>
        private static void EstimatedParametersDescription(
            Section section,
            EstimationSection eSection,
            bool isMatrixForm)
        {
            var pgTransVal = section.AddParagraph();
            pgTransVal.Format.Font.Size = 10;

            pgTransVal.AddText("x"); pgTransVal.AddFormattedText("f").Subscript = true;
            pgTransVal.AddText(", y");  pgTransVal.AddFormattedText("f").Subscript = true;
            pgTransVal.AddSpace(1);
            // The same resource format string is used for both lines, and only the coordinate
            // system name passed in changes between the from and to lines.
            pgTransVal.AddText(string.Format(" - " + Properties.ResourceEstimationReport.EstimatedParametersMatrixFormDescription,
                eSection.Match.FromCoordinateSystem.Name));

            pgTransVal.AddLineBreak();

            pgTransVal.AddText("x"); pgTransVal.AddFormattedText("t").Subscript = true;
            pgTransVal.AddText(", y"); pgTransVal.AddFormattedText("t").Subscript = true;
            pgTransVal.AddSpace(1);
            pgTransVal.AddText(string.Format(" - " + Properties.ResourceEstimationReport.EstimatedParametersMatrixFormDescription,
                eSection.Match.ToCoordinateSystem.Name));

            pgTransVal.AddLineBreak();
            pgTransVal.AddLineBreak();

            // The named-parameter branch prints the raw numeric properties, not the preformatted
            // Str properties used on the summary page. Numbers therefore appear in their default
            // ToString form for the current culture.
            if (!isMatrixForm)
            {
                var type = eSection.Results.EstimationType;
                var info = eSection.Results.EstimationInfo;

                // Identity writes no parameter lines at all. Translation stops after tx and ty,
                // and the rotation line is added for every other type.
                if (type != EstimateParameters.EstimationType.Identity)
                {
                    var par = section.AddParagraph();
                    par.AddText("t");    
                    par.AddFormattedText("x").Subscript = true;
                    par.AddText(" = ");
                    par.AddText(info.TranslationX + " (m)");
                    par.AddText(" - " + Properties.ResourceEstimationReport.EstimatedParametersDescriptionTranslationX);
                    par.AddLineBreak();
                    par.AddText("t");   
                    par.AddFormattedText("y").Subscript = true;
                    par.AddText(" = ");
                    par.AddText(info.TranslationY + " (m)");
                    par.AddText(" - " + Properties.ResourceEstimationReport.EstimatedParametersDescriptionTranslationY);
    
                    if (type != EstimateParameters.EstimationType.Translation)
                    {
                        par.AddLineBreak();
                        par.AddText("α");
                        par.AddText(" = ");
                        par.AddText(info.Rotation + " (deg)");
                        par.AddText(" - " + Properties.ResourceEstimationReport.EstimatedParametersDescriptionRotation);
                    }

                    // Helmert adds a single scale m. Affine adds ß, mx and my. These are the same
                    // symbols the formula from WriteEstimatedParameterValues uses.
                    if (type == EstimateParameters.EstimationType.Helmert)
                    {
                        par.AddLineBreak();
                        par.AddText("m");
                        par.AddText(" = ");
                        par.AddText(info.ScaleX.ToString());
                        par.AddText(" - " + Properties.ResourceEstimationReport.EstimatedParametersDescriptionScale);
                    }
                    else if(type == EstimateParameters.EstimationType.Affine)
                    {
                        par.AddLineBreak();
                        par.AddText("ß");
                        par.AddText(" = ");
                        par.AddText(info.Affinity + " (deg)");
                        par.AddText(" - " + Properties.ResourceEstimationReport.EstimatedParametersDescriptionAffinity);

                        par.AddLineBreak();
                        par.AddText("m");  par.AddFormattedText("x").Subscript = true;
                        par.AddText(" = ");
                        par.AddText(info.ScaleX.ToString());
                        par.AddText(" - " + Properties.ResourceEstimationReport.EstimatedParametersDescriptionScaleX);

                        par.AddLineBreak();
                        par.AddText("m");  par.AddFormattedText("y").Subscript = true;
                        par.AddText(" = ");
                        par.AddText(info.ScaleY.ToString());
                        par.AddText(" - " + Properties.ResourceEstimationReport.EstimatedParametersDescriptionScaleY);
                    }

                    par.AddLineBreak();
                    par.AddLineBreak();
                }
            }
            else
            {
                var type = eSection.Results.EstimationType;
                // When the type is not Identity, values must have at least six entries, because
                // indexes 0..5 are read below.
                double[] values = eSection.Results.Transformation.Values;
                // Identity prints no a1 to a6 lines. Every other type reads all six entries of
                // Transformation.Values.
                if (type != EstimateParameters.EstimationType.Identity)
                {
                    // a1
                    // a2
                    // a3
                    // a4
                    // a5
                    // a6
                    var par = section.AddParagraph();

                    par.AddText("a"); par.AddFormattedText("1").Subscript = true; 
                    par.AddText(" = ");
                    par.AddText(values[0].ToString());
                    par.AddLineBreak();
                    par.AddText("a"); par.AddFormattedText("2").Subscript = true; 
                    par.AddText(" = ");
                    par.AddText(values[1].ToString());
                    par.AddLineBreak();
                    par.AddText("a"); par.AddFormattedText("3").Subscript = true;
                    par.AddText(" = ");
                    par.AddText(values[2].ToString());
                    par.AddLineBreak();
                    par.AddText("a"); par.AddFormattedText("4").Subscript = true; 
                    par.AddText(" = ");
                    par.AddText(values[3].ToString());
                    par.AddLineBreak();
                    par.AddText("a"); par.AddFormattedText("5").Subscript = true; 
                    par.AddText(" = ");
                    par.AddText(values[4].ToString());
                    par.AddLineBreak();
                    par.AddText("a"); par.AddFormattedText("6").Subscript = true; 
                    par.AddText(" = ");
                    par.AddText(values[5].ToString());

                    par.AddLineBreak();
                    par.AddLineBreak();

                }


            }
        }

        /// <summary>
        /// Writes the transformation page: a heading, then a "values" block with symbol
        /// descriptions, named parameters and the formula, then a "matrix form" block with
        /// descriptions, a1 to a6 values and the two symbolic tables.
        /// </summary>
        private static void CreateTransformationPage(
            IGTServiceProvider serviceProvider,
            Document document,
            EstimationSection eSection)
        {
            Section section = document.LastSection;
            var pg = section.AddParagraph();
            pg.Format.Font.Size = 16;
            pg.AddText(Properties.ResourceEstimationReport.TransformationHeader);
            pg.AddLineBreak();
            pg.Format.SpaceAfter = "1cm";

            // xt, yt values 
            var pgVal = section.AddParagraph();
            pgVal.Format.Font.Size = 16;
            pgVal.Format.SpaceBefore = "0.2cm";
            pgVal.Format.SpaceAfter = "0.2cm";
            pgVal.AddText(Properties.ResourceEstimationReport.EstimatedParametersValues);
            // EstimatedParametersDescription adds its paragraphs after pgVal. The line break on
            // the next line is still appended to pgVal itself, because the paragraph object stays
            // in the section and can be edited after later paragraphs exist.
            EstimatedParametersDescription(section, eSection, false);
            pgVal.AddLineBreak();
            // The formula paragraph comes after the named parameter values, so the reader sees the
            // values before the formula that uses them.
            AddEstimatedParametersDetailed(serviceProvider, section, eSection);

            var pgMatrixHeader = section.AddParagraph();
            pgMatrixHeader.Format.Font.Size = 16;
            pgMatrixHeader.Format.SpaceBefore = "0.2cm";
            pgMatrixHeader.Format.SpaceAfter = "0.2cm";
            pgMatrixHeader.AddText(Properties.ResourceEstimationReport.EstimatedParametersMatrixForm);
            // In matrix mode the description ends with the numeric a1 to a6, and
            // AddEstimatedParametersMatrixForm then adds the symbolic tables those numbers fill
            // in.
            EstimatedParametersDescription(section, eSection, true);
            pgMatrixHeader.AddLineBreak();
            AddEstimatedParametersMatrixForm(serviceProvider, section, eSection);
        }
    }

}

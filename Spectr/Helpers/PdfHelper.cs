/*
 * Builds a one-page A4 PDF report for a pile hit as a single-column table of five stacked blocks:
 * a header with object, pile and hit numbers and date, the signal and spectrum chart images, the
 * graph settings, the comment, and sign-off labels. Block heights are fixed constants, and
 * whatever page height they and the margins leave goes to the charts, split 60 to 40 between
 * signal and spectrum. GetImageSize exposes that split so charts can be rendered at the size they
 * will be printed. For text fields the metadata argument wins when it is non-null, otherwise
 * extParams is used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using IpFuncLib.Helpers;
using Spectr.Models;
using SkiaSharp;
using Font = iTextSharp.text.Font;
using Image = iTextSharp.text.Image;
using Spectr.Misc;
using Rectangle = iTextSharp.text.Rectangle;

namespace Spectr.Helpers
{
    public static class PdfHelper
    {
        // Отступы границ в PDF
        private const float LeftMargin = 60;
        private const float RightMargin = 20;
        private const float TopMargin = 30;
        private const float BottomMargin = 30;

        // Размеры ячеек
        private const float DefaultPadding = 2f;
        /// <summary>
        /// The two shares add up to 1, so the two chart images together fill the chart block.
        /// </summary>
        private const float SignalPercent = 0.6f;
        private const float SpectrPercent = 0.4f;

        private const float HeightHeader = 45;
        private const float HeightMiddle = 32;
        private const float HeightComments = 60;
        private const float HeightBottom = 18;

        /// <summary>
        /// With A4 at 842 points tall this is 842 - 30 - 30 - 45 - 32 - 60 - 18 = 627 points for
        /// the chart block.
        /// </summary>
        private static float HeightGraphs
        {
            get
            {
                return PageSize.A4.Height 
                    - TopMargin 
                    - BottomMargin 
                    - HeightHeader 
                    - HeightMiddle 
                    - HeightComments 
                    - HeightBottom;
            }
        }

        public static void CreateReport(string fileName, string strDateTime, 
            PileHitMetadata extParams,
            MemoryStream chartSignal,
            MemoryStream chartSpectrum,
            PileHitMetadata metadata, 
            PileHitGraphParams graphParams)
        {

            var doc = new Document(PageSize.A4, LeftMargin, RightMargin, TopMargin, BottomMargin);
            // Close below flushes and ends the file; the stream is also released when building the
            // report fails, so the file is not left locked.
            using var stream = new FileStream(fileName, FileMode.Create);
            // The writer must be attached before Open so that everything added to doc is written
            // into stream.
            PdfWriter.GetInstance(doc, stream);
            doc.Open();
            doc.AddAuthor("ООО Пример");
            doc.AddSubject("Отчет по удару сваи.");
            doc.AddCreationDate();
            doc.AddCreator("Приложение Спектр 3");
            doc.AddTitle("PDF отчет");

            // Identity-H encoding with an embedded font lets the Cyrillic labels render.
            Font rusFont = GetFont("Arial");
            rusFont.Size = 10;

            // One column at full width makes each block span the page between the margins, and
            // AddCells stacks the blocks in argument order.
            var table = new PdfPTable(1) { WidthPercentage = 100 };
            
            // Заголовок Название объекта - № сваи и удара - Дата
            AddCells(table,
                 MakeHeaderBlock(rusFont, extParams, metadata, strDateTime),
                 MakeGraphsBlock(chartSignal, chartSpectrum),
                 MakeMiddleBlock(rusFont, graphParams),
                 MakeCommentsBlock(rusFont, extParams, metadata),
                 MakeBottomBlock(rusFont)
             );

            // The table goes into the document in one piece only after every block is built; Close
            // then writes out the document.
            doc.Add(table);
            doc.Close();
        }

        /// <summary>
        /// Nested two-column table: an empty bordered row as a top rule, the object name across
        /// both columns, then pile and hit numbers on the left and date and time right-aligned on
        /// the right. When metadata is null extParams supplies every field, so it must then be
        /// non-null.
        /// </summary>
        private static PdfPCell MakeHeaderBlock(Font rusFont, PileHitMetadata extParams, PileHitMetadata metadata, string strDateTime)
        {
            var blockTable = new PdfPTable(2) { WidthPercentage = 100 };
            var cell = new PdfPCell(new Phrase())
            {
                Border = Rectangle.BOTTOM_BORDER,
                Colspan = 2,
                FixedHeight = 15
            };
            blockTable.AddCell(cell);

            cell = new PdfPCell(new Phrase(" Название объекта: " + (metadata != null ? metadata.ObjectName : extParams.ObjectName), rusFont))
            {
                Border = Rectangle.NO_BORDER,
                Colspan = 2,
                FixedHeight = 14
            };
            blockTable.AddCell(cell);

            cell = new PdfPCell(new Phrase(" № сваи: " + (metadata != null ? metadata.PileNum : extParams.PileNum) +
                                            ";  № удара:" + (metadata != null ? metadata.HitNum : extParams.HitNum), rusFont))
            {
                Border = Rectangle.NO_BORDER,
                FixedHeight = 14
            };
            blockTable.AddCell(cell);

            // This fallback reads extParams even when metadata is given, so extParams must be
            // non-null whenever strDateTime is empty.
            if (String.IsNullOrEmpty(strDateTime)) strDateTime = extParams.Datetime;

            // When the name yields no date, GetValueOrDefault gives DateTime.MinValue, printed as
            // 01.01.01 and 00:00:00.
            var dateTime = MiscHelper.SignalFileNameToDt(strDateTime).GetValueOrDefault();
            var date = dateTime.ToString("dd.MM.yy");
            var time = dateTime.ToString("HH:mm:ss");

            cell = new PdfPCell(new Phrase("  Дата  " + date + ";  Время " + time, rusFont))
            {
                Border = Rectangle.NO_BORDER,
                PaddingBottom = DefaultPadding,
                FixedHeight = 16,
                PaddingRight = 5,
                HorizontalAlignment = Rectangle.ALIGN_RIGHT
            };
            blockTable.AddCell(cell);

            return new PdfPCell(blockTable);
        }

        private static PdfPCell MakeGraphsBlock(
            MemoryStream chartSignal,
            MemoryStream chartSpectrum)
        {
            // One cell holds both images, signal first, with a height taken from the same budget
            // GetImageSize uses.
            var cell = new PdfPCell
            {
                Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER | Rectangle.BOTTOM_BORDER,
                PaddingLeft = DefaultPadding,
                PaddingTop = DefaultPadding,
                PaddingBottom = DefaultPadding,
                PaddingRight = DefaultPadding,
                FixedHeight = HeightGraphs - DefaultPadding
            };
            

            InsertImage(cell, chartSignal, GraphType.Signal);
            InsertImage(cell, chartSpectrum, GraphType.Spectr);
            return cell;
        }

        private static PdfPCell MakeMiddleBlock(Font rusFont, PileHitGraphParams graphParams)
        {
            // Cells fill the three columns left to right, giving two rows: pile length label,
            // velocity, low-pass state, then an empty cell, the coefficient and the high-pass
            // state; adding or removing a cell shifts every later one.
            var blockTable = new PdfPTable(3) { WidthPercentage = 100 };
            var cell = new PdfPCell(new Phrase(" Длина сваи, м", rusFont))
            {
                Border = Rectangle.NO_BORDER,
                Colspan = 0
            };
            blockTable.AddCell(cell);

            cell = new PdfPCell(new Phrase(string.Format(@" Скорость: {0}м/с", graphParams.Velocity), rusFont))
            {
                Border = Rectangle.LEFT_BORDER,
                FixedHeight = 15
            };
            blockTable.AddCell(cell);
            cell = new PdfPCell(new Phrase(" ФНЧ: " + (graphParams.IsFiltrLowpass ? "вкл." : "выкл."), rusFont))
            {
                Border = Rectangle.LEFT_BORDER
            };
            blockTable.AddCell(cell);

            cell = new PdfPCell(new Phrase("", rusFont))
            {
                Border = Rectangle.NO_BORDER,
                PaddingBottom = DefaultPadding,
                FixedHeight = 17
            };
            blockTable.AddCell(cell);

            cell = new PdfPCell(new Phrase(" Коэф.: " + graphParams.TrackBar, rusFont))
            {
                Border = Rectangle.LEFT_BORDER,
                PaddingBottom = DefaultPadding,
                FixedHeight = 17
            };
            blockTable.AddCell(cell);

            cell = new PdfPCell(new Phrase(" ФВЧ: " + (graphParams.IsFiltrHipass ? "вкл." : "выкл."), rusFont))
            {
                Border = Rectangle.LEFT_BORDER,
                PaddingBottom = DefaultPadding,
                FixedHeight = 17
            };
            blockTable.AddCell(cell);

            return new PdfPCell(blockTable) { Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER | Rectangle.BOTTOM_BORDER };
        }

        private static PdfPCell MakeCommentsBlock(Font rusFont, PileHitMetadata extParams, PileHitMetadata metadata)
        {
            var blockTable = new PdfPTable(1) { WidthPercentage = 100 };
            // The comment sits in a cell of fixed height 58, so the block keeps its place in the
            // height budget whatever the comment length.
            var cell = new PdfPCell(new Phrase(" " + (metadata != null ? metadata.Comment : extParams.Comment), rusFont))
            {
                Border = Rectangle.NO_BORDER,
                FixedHeight = 58,
                PaddingBottom = DefaultPadding
            };
            blockTable.AddCell(cell);

            return new PdfPCell(blockTable) { Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER | Rectangle.BOTTOM_BORDER };
        }

        private static PdfPCell MakeBottomBlock(Font rusFont)
        {
            var blockTable = new PdfPTable(2) { WidthPercentage = 100 };
            // Two labels with no values after them, date and compiled-by, side by side.
            var cell = new PdfPCell(new Phrase(" Дата:", rusFont)) { Border = Rectangle.NO_BORDER };
            blockTable.AddCell(cell);

            cell = new PdfPCell(new Phrase(" Составил:", rusFont)) { Border = Rectangle.NO_BORDER };
            blockTable.AddCell(cell);
            
            return new PdfPCell(blockTable)
            {
                Border = Rectangle.LEFT_BORDER | Rectangle.RIGHT_BORDER | Rectangle.BOTTOM_BORDER,
                FixedHeight = 16,
                PaddingBottom = DefaultPadding
            };
        }

        private static void InsertImage(PdfPCell cell, Stream chartImage, GraphType graph)
        {
            // Without a stream the cell keeps its padding but gets no image.
            if (chartImage == null) return;

            Size imageSize = GetImageSize(graph);
            // The snapshot stream is handed over at its end; SkiaSharp decodes from the position.
            chartImage.Position = 0;
            var image = Image.GetInstance(SKBitmap.Decode(chartImage), BaseColor.White);
            image.Alignment = Element.ALIGN_CENTER;
            // ScaleAbsolute sets exact width and height, so the chart is stretched to the box
            // regardless of its aspect ratio.
            image.ScaleAbsolute(imageSize.Width, imageSize.Height);
            image.SpacingAfter = DefaultPadding;
            cell.AddElement(image);
        }

        /// <summary>
        /// Width is 595 - 60 - 20 - 4 = 511 points; height is 627 * 0.6 - 4 = 372.2, cut to 372,
        /// for the signal and 627 * 0.4 - 4 = 246.8, cut to 246, for the spectrum.
        /// </summary>
        public static Size GetImageSize(GraphType graph)
        {
            return new Size(
                (int)(PageSize.A4.Width - LeftMargin - RightMargin - 4),
                (int)(HeightGraphs * (graph == GraphType.Signal ? SignalPercent : SpectrPercent) - 4));
        }


        private static Font GetFont(string fontName)
        {
            // Registers the font file from the Windows Fonts folder, for example
            // SystemRoot\Fonts\Arial.ttf, only when FontFactory does not already know the name.
            if (!FontFactory.IsRegistered(fontName))
                FontFactory.Register(
                    Environment.GetEnvironmentVariable("SystemRoot") + @"\Fonts\" + fontName + ".ttf");

            return FontFactory.GetFont(fontName, BaseFont.IDENTITY_H, BaseFont.EMBEDDED);
        }

        /// <summary>
        /// Extension on PdfPTable that adds the cells in the order given.
        /// </summary>
        private static void AddCells(this PdfPTable table, params PdfPCell[] cells)
        {
            foreach (var cell in cells)
            {
                table.AddCell(cell);
            }
        }

    }

}

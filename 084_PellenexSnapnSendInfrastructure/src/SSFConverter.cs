/*
 * Exports a Markup to a PDF file with iTextSharp. ToPseudoPDF sizes the page from the markup,
 * draws the supplied bitmap as a full-page background, and adds each text annotation as a PDF note
 * with author, dates and label attached. Every position goes through ToiTextSharpRectangle or
 * ToITextSharpCoordinates, which multiply by _unitFactor and flip the y axis: markup y grows
 * downward from the top-left, while PDF y grows upward from the bottom-left. ToPseudoPDF sets
 * _document and _writer, so the Add and CreatePdfAnnotation helpers only work during that call.
 */
using System;
using Pellenex.SnapnSend.Infrastructure.Models;
using System.IO;
using Pellenex.SnapnSend.Infrastructure.Properties;
using Pellenex.SnapnSendLib;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.xml;
using Pellenex.SnapnSendLib.Win32;
using Annotation = Pellenex.SnapnSend.Infrastructure.Models.Annotation;
using Rectangle = iTextSharp.text.Rectangle;
using Image = Pellenex.SnapnSend.Infrastructure.Models.Image;
using Color = Pellenex.SnapnSend.Infrastructure.Models.Color;
using Font = Pellenex.SnapnSend.Infrastructure.Models.Font;


namespace Pellenex.SnapnSend.Infrastructure
{
	public class SSFConverter
	{
		#region Constructors

		public SSFConverter(Markup markup)
		{
			if (markup == null)
				throw new ArgumentNullException("markup");

			// Registers the system font folder with FontFactory's global registry each time an
			// instance is built, so family names passed to FontFactory.GetFont can resolve to
			// installed fonts.
			FontFactory.RegisterDirectory(ManagedWrappers.GetSystemFontsFolderPath());

			_markup = markup;
		}

		#endregion


		#region Function Members

		/// <summary>
		/// Throws ArgumentNullException for a null path or background. fileMode decides whether an
		/// existing file is replaced or rejected, and the stream is opened write-only.
		/// </summary>
		public void ToPseudoPDF(string filePath, FileMode fileMode, BitmapSource backgroundImage)
		{
			if (filePath == null)
				throw new ArgumentNullException("filePath");

			if (backgroundImage == null)
				throw new ArgumentNullException("backgroundImage");

			// The page is the markup size scaled by 0.75 with its origin at the bottom-left, so an
			// 800 x 600 markup gives a 600 x 450 page.
			_document = new Document(ToiTextSharpRectangle(_markup.Size));

			try
			{
				_writer = PdfWriter.GetInstance(_document, new FileStream(filePath, fileMode, FileAccess.Write));

				_document.Open();

				// The background goes into the page content first, and the text annotations then
				// attach to that same single page through _writer.
				AddBackgroundImage(backgroundImage);
				AddTextAnnotations();

				_document.AddTitle(_markup.Title);
				_document.AddSubject(_markup.ProjectName);

				_document.AddCreator(Resources.ApplicationName);
				_document.AddAuthor(Settings.Default.Author.Name);
			}
			finally
			{
				// Runs even when a step above throws, so every path out of the method ends by
				// closing the document.
				_document.Close();
			}
		}

		/// <summary>
		/// Maps a line ending to the PDF name used in the LE entry. Any other value throws
		/// NotSupportedException, so a new LineEnding member breaks line export until it is added
		/// here.
		/// </summary>
		private static PdfName ToPdfLineEndingStyle(LineEnding lineEnding)
		{
			switch (lineEnding)
			{
				case LineEnding.LINE_ENDING_FILLEDARROW:
					return new PdfName(@"ClosedArrow");

				case LineEnding.LINE_ENDING_FILLEDCIRCLE:
					return new PdfName(@"Circle");

				case LineEnding.LINE_ENDING_FILLEDSQUARE:
					return new PdfName(@"Square");

				case LineEnding.LINE_ENDING_FILLEDDIAMOND:
					return new PdfName(@"Diamond");

				case LineEnding.LINE_ENDING_NONE:
					return new PdfName(@"None");

				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Dispatches on the runtime type to build the PDF annotation, then adds the entries that
		/// every kind shares. An annotation of none of the three kinds throws NotSupportedException
		/// before anything reaches the writer.
		/// </summary>
		private void Add(Annotation annotation)
		{
			PdfAnnotation pdfAnnotation;

			if (annotation is TextAnnotation)
				pdfAnnotation = CreatePdfAnnotation(annotation as TextAnnotation);
			else if (annotation is HighlightAnnotation)
				pdfAnnotation = CreatePdfAnnotation(annotation as HighlightAnnotation);
			else if (annotation is ShapeAnnotation)
				pdfAnnotation = CreatePdfAnnotation(annotation as ShapeAnnotation);
			else
				throw new NotSupportedException();

			// T and Author both carry the first modifier's name, and CreationDate and ModDate both
			// use the first modification time. A null FirstModificationInfo or Author throws
			// NullReferenceException here.
			pdfAnnotation.Put(new PdfName(@"T"), new PdfString(annotation.FirstModificationInfo.Author.Name));
			pdfAnnotation.Put(new PdfName(@"Author"), new PdfString(annotation.FirstModificationInfo.Author.Name));
			pdfAnnotation.Put(new PdfName(@"CreationDate"), new PdfDate(annotation.FirstModificationInfo.DateTime));
			pdfAnnotation.Put(new PdfName(@"ModDate"), new PdfDate(annotation.FirstModificationInfo.DateTime));
			pdfAnnotation.Put(new PdfName(@"Subj"), new PdfString(annotation.Label));

			if (!(annotation is TextAnnotation)) // Leave text annotation's note empty so that Acrobat Reader does not show its 'note' popup box
				pdfAnnotation.Put(new PdfName(@"Contents"), new PdfString(annotation.FirstModificationInfo.Note));

			_writer.AddAnnotation(pdfAnnotation);
		}

		/// <summary>
		/// Crops the bitmap to CropRect and passes it through a temp file so iTextSharp can load
		/// it, then stretches it over BoundingRect. Crop values are truncated to int: a CropRect at
		/// (10.7, 5.2) sized 100.9 x 50.5 becomes Int32Rect(10, 5, 100, 50).
		/// </summary>
		private void Add(Image ssfImage)
		{
			var croppedBitmapImage = new CroppedBitmap(ssfImage.BitmapImage,
													   new Int32Rect((int) ssfImage.CropRect.Position.X,
																	 (int) ssfImage.CropRect.Position.Y,
																	 (int) ssfImage.CropRect.Width,
																	 (int) ssfImage.CropRect.Height));

			// AddBackgroundImage uses the same temp file name, and each call overwrites the file
			// with FileMode.Create. Only the extension comes from the source file name.
			string tempFilePath = Path.GetTempPath() + @"SSFConverterTempFile" + Path.GetExtension(ssfImage.FileName);

			Utils.SaveBitmapSourceToFile(croppedBitmapImage, tempFilePath, FileMode.Create);

			iTextSharp.text.Image iTextSharpImage = iTextSharp.text.Image.GetInstance(tempFilePath);
			Rectangle iTextSharpRectangle = ToiTextSharpRectangle(ssfImage.BoundingRect);

			// SetAbsolutePosition takes the lower-left corner, which is why the flipped
			// rectangle's Left and Bottom are used. ScaleAbsolute then sets width and height
			// independently, without keeping the aspect ratio.
			iTextSharpImage.SetAbsolutePosition(iTextSharpRectangle.Left, iTextSharpRectangle.Bottom);
			iTextSharpImage.ScaleAbsolute(iTextSharpRectangle.Width, iTextSharpRectangle.Height);

			_document.Add(iTextSharpImage);
		}

		/// <summary>
		/// Writes the background to the shared temp file, with the extension taken from the default
		/// image format, then stretches it over the whole page from (0, 0).
		/// </summary>
		private void AddBackgroundImage(BitmapSource backgroundImage)
		{
			string tempFilePath = Path.GetTempPath() + @"SSFConverterTempFile" +
								  Path.GetExtension(Utils.GetFileExtensionForImageFormat(GlobalConstants.Instance.DefaultImageFormat));

			Utils.SaveBitmapSourceToFile(backgroundImage, tempFilePath, FileMode.Create);

			iTextSharp.text.Image iTextSharpImage = iTextSharp.text.Image.GetInstance(tempFilePath);
			Rectangle iTextSharpRectangle = ToiTextSharpRectangle(_markup.Size);

			iTextSharpImage.SetAbsolutePosition(iTextSharpRectangle.Left, iTextSharpRectangle.Bottom);
			iTextSharpImage.ScaleAbsolute(iTextSharpRectangle.Width, iTextSharpRectangle.Height);

			_document.Add(iTextSharpImage);
		}

		/// <summary>
		/// Walks the markup objects in order and sends images and annotations to the matching Add
		/// overload. Objects of any other type are skipped without error.
		/// </summary>
		private void AddSSFObjects()
		{
			foreach (SSFObject ssfObject in _markup.SSFObjects)
			{
				if (ssfObject is Image)
					Add(ssfObject as Image);
				else if (ssfObject is Annotation)
					Add(ssfObject as Annotation);
			}
		}

		/// <summary>
		/// OfType filters and casts in one step, so images, highlights and shapes are left out of
		/// the PDF this path builds.
		/// </summary>
		private void AddTextAnnotations()
		{
			foreach (TextAnnotation textAnnotation in _markup.SSFObjects.OfType<TextAnnotation>())
			{
				Add(textAnnotation);
			}
		}

		/// <summary>
		/// Builds an open note annotation at Position with the suggested width and height. Its
		/// title is the label, its content is the text, its icon is Note, and its color is the font
		/// color.
		/// </summary>
		private PdfAnnotation CreatePdfAnnotation(TextAnnotation textAnnotation)
		{
			var pdfAnnotation = PdfAnnotation.CreateText(_writer, ToiTextSharpRectangle(new Pellenex.SnapnSend.Infrastructure.Models.Rectangle(textAnnotation.Position, textAnnotation.SuggestedWidth, textAnnotation.SuggestedHeight)), textAnnotation.Label, textAnnotation.Text, true, @"Note");
			pdfAnnotation.Color = ToITextSharpColor(textAnnotation.Font.FontColor);

			return pdfAnnotation;
		}

		/// <summary>
		/// Draws the highlight as a square annotation whose color and interior color (IC) both come
		/// from the fill color. CA 0.5 makes the whole annotation half transparent.
		/// </summary>
		private PdfAnnotation CreatePdfAnnotation(HighlightAnnotation highlightAnnotation)
		{
			var rectangle = ToiTextSharpRectangle(highlightAnnotation.BoundingRect);
			var pdfAnnotation = PdfAnnotation.CreateSquareCircle(_writer, rectangle, highlightAnnotation.Label, true);
			pdfAnnotation.Color = ToITextSharpColor(highlightAnnotation.FillColor);

			pdfAnnotation.Put(new PdfName(@"IC"), ToPdfRGBColorArray(highlightAnnotation.FillColor));
			pdfAnnotation.Put(new PdfName(@"CA"), new PdfNumber(0.5));

			return pdfAnnotation;
		}

		/// <summary>
		/// Builds the annotation for the specific shape, then applies the shared border from
		/// LineStyle and the line color. An unknown ShapeAnnotation subtype throws
		/// NotSupportedException.
		/// </summary>
		private PdfAnnotation CreatePdfAnnotation(ShapeAnnotation shapeAnnotation)
		{
			PdfAnnotation pdfAnnotation;

			if (shapeAnnotation is RectangleAnnotation)
				pdfAnnotation = CreatePdfShapeAnnotation(shapeAnnotation as RectangleAnnotation);
			else if (shapeAnnotation is EllipseAnnotation)
				pdfAnnotation = CreatePdfShapeAnnotation(shapeAnnotation as EllipseAnnotation);
			else if (shapeAnnotation is LineAnnotation)
				pdfAnnotation = CreatePdfShapeAnnotation(shapeAnnotation as LineAnnotation);
			else
				throw new NotSupportedException();

			pdfAnnotation.BorderStyle = ToPdfBorderDictionary(shapeAnnotation.LineStyle);
			pdfAnnotation.Color = ToITextSharpColor(shapeAnnotation.LineColor);

			return pdfAnnotation;
		}

		/// <summary>
		/// Converts each endpoint into PDF space on its own; with markup height 600, a start point
		/// at (100, 200) becomes (75, 300). The bounding rect only sets the annotation's area,
		/// while the endpoints set the line that is drawn.
		/// </summary>
		private PdfAnnotation CreatePdfShapeAnnotation(LineAnnotation lineAnnotation)
		{
			double iTextSharpX1 = lineAnnotation.Line.StartPoint.X;
			double iTextSharpY1 = lineAnnotation.Line.StartPoint.Y;
			double iTextSharpX2 = lineAnnotation.Line.EndPoint.X;
			double iTextSharpY2 = lineAnnotation.Line.EndPoint.Y;

			ToITextSharpCoordinates(ref iTextSharpX1, ref iTextSharpY1);
			ToITextSharpCoordinates(ref iTextSharpX2, ref iTextSharpY2);

			var pdfAnnotation = PdfAnnotation.CreateLine(_writer, ToiTextSharpRectangle(lineAnnotation.Line.BoundingRect), lineAnnotation.Label,
														 (float) iTextSharpX1, (float) iTextSharpY1, (float) iTextSharpX2, (float) iTextSharpY2);

			// The LE array lists the start ending before the end ending. IC fills closed endings,
			// such as the filled arrow, with the line color.
			var lineEndingArray = new PdfArray();
			lineEndingArray.Add(ToPdfLineEndingStyle(lineAnnotation.LineEndingAtStart));
			lineEndingArray.Add(ToPdfLineEndingStyle(lineAnnotation.LineEndingAtEnd));

			pdfAnnotation.Put(new PdfName(@"LE"), lineEndingArray);
			pdfAnnotation.Put(new PdfName(@"IC"), ToPdfRGBColorArray(lineAnnotation.LineColor));

			return pdfAnnotation;
		}

		/// <summary>
		/// CreateSquareCircle draws a square when its last argument is true and a circle when it is
		/// false. That flag is the only difference from the ellipse overload below.
		/// </summary>
		private PdfAnnotation CreatePdfShapeAnnotation(RectangleAnnotation rectangleAnnotation)
		{
			return PdfAnnotation.CreateSquareCircle(_writer, ToiTextSharpRectangle(rectangleAnnotation.BoundingRect), string.Empty, true);
		}

		private PdfAnnotation CreatePdfShapeAnnotation(EllipseAnnotation ellipseAnnotation)
		{
			return PdfAnnotation.CreateSquareCircle(_writer, ToiTextSharpRectangle(ellipseAnnotation.BoundingRect), string.Empty, false);
		}

		/// <summary>
		/// Copies the 0–255 red, green, blue and alpha components directly into iTextSharp's color.
		/// </summary>
		private BaseColor ToITextSharpColor(Color ssfColor)
		{
			return new BaseColor(ssfColor.R, ssfColor.G, ssfColor.B, ssfColor.A);
		}

		/// <summary>
		/// Scales and flips one point in place; with markup height 600, (40, 100) becomes (30,
		/// 375).
		/// </summary>
		private void ToITextSharpCoordinates(ref double x, ref double y)
		{
			x = x * _unitFactor;
			y = (_markup.Size.Height - y) * _unitFactor;
		}

		/// <summary>
		/// Looks up the family among the fonts the constructor registered and returns only its
		/// BaseFont, so the size and color passed in do not reach the result.
		/// </summary>
		private BaseFont ToPdfBaseFont(Font font)
		{
			return FontFactory.GetFont(font.FontFamily, ToPdfFontSize(font.FontSize), ToITextSharpColor(font.FontColor)).BaseFont;
		}

		/// <summary>
		/// The border width is scaled like the coordinates, and the style is always dashed. The
		/// dash pattern decides whether the line actually looks solid.
		/// </summary>
		private PdfBorderDictionary ToPdfBorderDictionary(LineStyle lineStyle)
		{
			return new PdfBorderDictionary((float) (lineStyle.Width * _unitFactor), PdfBorderDictionary.STYLE_DASHED, ToPdfDashPattern(lineStyle));
		}

		/// <summary>
		/// Dash and gap lengths are multiples of the scaled width. For width 2 (1.5 after scaling),
		/// solid is 1.5 on with no gap, dashed is 6 on and 3 off, and dotted is 1.5 on and 3 off.
		/// Other patterns throw NotSupportedException.
		/// </summary>
		private PdfDashPattern ToPdfDashPattern(LineStyle lineStyle)
		{
			PdfDashPattern dashPattern;
			var unitLineWidth = (float) (lineStyle.Width * _unitFactor);

			switch (lineStyle.Pattern)
			{
				case LinePattern.LINE_PATTERN_SOLID:
					dashPattern = new PdfDashPattern(1*unitLineWidth, 0);
					break;

				case LinePattern.LINE_PATTERN_DASHED:
					dashPattern = new PdfDashPattern(4*unitLineWidth, 2*unitLineWidth);
					break;

				case LinePattern.LINE_PATTERN_DOTTED:
					dashPattern = new PdfDashPattern(1*unitLineWidth, 2*unitLineWidth);
					break;

				default:
					throw new NotSupportedException();
			}

			return dashPattern;
		}

		/// <summary>
		/// Scales the size and rounds it to one decimal: 13.5 becomes 10.125, then 10.1.
		/// </summary>
		private float ToPdfFontSize(double fontSize)
		{
			return (float) Math.Round(fontSize * _unitFactor, 1);
		}

		/// <summary>
		/// Converts 0–255 components to the 0–1 range that PDF color arrays use and drops alpha, so
		/// (255, 0, 0) gives [1, 0, 0].
		/// </summary>
		private PdfArray ToPdfRGBColorArray(Color ssfColor)
		{
			return new PdfArray(new[] {ssfColor.R*(1f/255), ssfColor.G*(1f/255), ssfColor.B*(1f/255)});
		}

		/// <summary>
		/// Converts a rectangle with a top-left origin into PDF lower-left and upper-right corners.
		/// With markup height 600, a 200 x 50 rectangle at (40, 100) gives (30, 337.5) to (180,
		/// 375).
		/// </summary>
		private Rectangle ToiTextSharpRectangle(Pellenex.SnapnSend.Infrastructure.Models.Rectangle ssfRectangle)
		{
			return new Rectangle((float) (ssfRectangle.Position.X*_unitFactor),
								 (float) ((_markup.Size.Height - (ssfRectangle.Position.Y + ssfRectangle.Height))*_unitFactor),
								 (float) ((ssfRectangle.Position.X + ssfRectangle.Width)*_unitFactor),
								 (float) ((_markup.Size.Height - ssfRectangle.Position.Y)*_unitFactor));
		}

		/// <summary>
		/// Turns a size into a rectangle anchored at (0, 0), with both sides scaled by 0.75.
		/// </summary>
		private Rectangle ToiTextSharpRectangle(Pellenex.SnapnSend.Infrastructure.Models.Size ssfSize)
		{
			return new Rectangle((float) (ssfSize.Width*_unitFactor), (float) (ssfSize.Height*_unitFactor));
		}

		#endregion


		#region Fields

		private readonly Markup _markup;
		/// <summary>
		/// Each ToPseudoPDF call replaces _document and _writer, and both are null before the first
		/// call.
		/// </summary>
		private Document _document;
		/// <summary>
		/// Multiplier applied to every position, length, line width and font size written to the
		/// PDF.
		/// </summary>
		private readonly double _unitFactor = 0.75;
		private PdfWriter _writer;

		#endregion
	}
}

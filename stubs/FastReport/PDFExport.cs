// Part of the plain stand-in for the FastReport engine: a minimal PDF writer. Each prepared page's lines
// go out in a TrueType font embedded whole (DejaVu Sans or Arial, for Arabic as well as Latin text) with
// a ToUnicode map, so PDF readers and pdftotext read the text back; pictures go out as RGB images. A page
// that runs past the bottom goes on to a new one.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace FastReport.Export
{
    public abstract class ExportBase : IDisposable
    {
        /// <summary>
        /// FastReport's exports take the Report and read its prepared pages themselves. Here the
        /// Report passes its page lists instead, each a flat run of text lines and pictures with no
        /// positions or sizes.
        /// </summary>
        internal abstract void Export(List<List<ComponentBase>> pages, string fileName);

        public void Dispose()
        {
        }
    }
}

namespace FastReport.Export.Pdf
{
    public class PDFExport : ExportBase
    {
        private static readonly string[] FontFiles =
        {
            "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf",
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf")
        };
        /// <summary>
        /// Every page is A4 in points, with fixed margins, one font size and one line height.
        /// FastReport's PDF export keeps each object's position, size and font from the template.
        /// </summary>
        private const int Width = 595, Height = 842, Margin = 40, FontSize = 10, LineHeight = 14;

        private readonly List<byte[]> objects = new List<byte[]>();

        internal override void Export(List<List<ComponentBase>> pages, string fileName)
        {
            // One font serves every line: the first of the two files that exists. No font setting
            // of any object is read, and with neither file present First throws.
            var font = new TrueTypeFont(FontFiles.First(File.Exists));
            var used = new SortedDictionary<int, char>();
            objects.Clear();
            // 1 catalog, 2 pages, 3 font, 4 CID font, 5 descriptor, 6 font file, 7 ToUnicode: written last.
            for (int i = 0; i < 7; i++)
                objects.Add(null);
            var pageIds = new List<int>();
            foreach (List<ComponentBase> page in pages)
            {
                var content = new StringBuilder();
                var images = new List<int>();
                int y = Height - Margin;
                foreach (ComponentBase item in page)
                {
                    if (item is PictureObject picture)
                    {
                        byte[] rgb;
                        int w, h;
                        try
                        {
                            using (var bitmap = new Bitmap(picture.ImageLocation))
                            {
                                w = bitmap.Width;
                                h = bitmap.Height;
                                rgb = new byte[w * h * 3];
                                for (int py = 0; py < h; py++)
                                    for (int px = 0; px < w; px++)
                                    {
                                        Color c = bitmap.GetPixel(px, py);
                                        int at = (py * w + px) * 3;
                                        rgb[at] = c.R;
                                        rgb[at + 1] = c.G;
                                        rgb[at + 2] = c.B;
                                    }
                            }
                        }
                        catch (Exception)
                        {
                            continue;  // no picture at that location: the object stays empty
                        }
                        // A picture is scaled down to at most 100 points high and the text width,
                        // and is never enlarged. FastReport instead fits it to the PictureObject's
                        // own bounds.
                        double scale = Math.Min(1, Math.Min(100.0 / h, (Width - 2.0 * Margin) / w));
                        int sw = (int)(w * scale), sh = (int)(h * scale);
                        if (y - sh < Margin)
                            NewPage(pageIds, content, images, ref y);
                        images.Add(Add(Stream(string.Format("/Type /XObject /Subtype /Image /Width {0} /Height {1} /ColorSpace /DeviceRGB /BitsPerComponent 8", w, h), rgb)));
                        y -= sh;
                        content.AppendFormat("q {0} 0 0 {1} {2} {3} cm /Im{4} Do Q\n", sw, sh, Margin, y, images.Count);
                        y -= LineHeight / 2;
                        continue;
                    }
                    foreach (string line in ((TextObject)item).Text.Replace("\r", "").Split('\n'))
                    {
                        if (y - LineHeight < Margin)
                            NewPage(pageIds, content, images, ref y);
                        y -= LineHeight;
                        content.AppendFormat("BT /F1 {0} Tf {1} {2} Td <", FontSize, Margin, y);
                        // Right-to-left runs go out in visual order, the order a PDF reader reads back.
                        string visual = Regex.Replace(line, @"[\u0590-\u08FF\uFB50-\uFEFF]+(?:[\s\-]+[\u0590-\u08FF\uFB50-\uFEFF]+)*", m => new string(m.Value.Reverse().ToArray()));
                        foreach (char c in visual)
                        {
                            int glyph = font.Glyph(c);
                            used[glyph] = c;
                            content.Append(glyph.ToString("X4"));
                        }
                        content.Append("> Tj ET\n");
                    }
                }
                NewPage(pageIds, content, images, ref y);
            }

            objects[0] = Ascii("<< /Type /Catalog /Pages 2 0 R >>");
            objects[1] = Ascii(string.Format("<< /Type /Pages /Kids [{0}] /Count {1} >>", string.Join(" ", pageIds.Select(id => id + " 0 R")), pageIds.Count));
            objects[2] = Ascii("<< /Type /Font /Subtype /Type0 /BaseFont /ReportFont /Encoding /Identity-H /DescendantFonts [4 0 R] /ToUnicode 7 0 R >>");
            objects[3] = Ascii("<< /Type /Font /Subtype /CIDFontType2 /BaseFont /ReportFont /CIDSystemInfo << /Registry (Adobe) /Ordering (Identity) /Supplement 0 >> /FontDescriptor 5 0 R /CIDToGIDMap /Identity /W ["
                + string.Concat(used.Keys.Select(g => g + " [" + font.Width(g) + "] ")) + "] >>");
            objects[4] = Ascii("<< /Type /FontDescriptor /FontName /ReportFont /Flags 32 /FontBBox [-1000 -300 2000 1000] /ItalicAngle 0 /Ascent 900 /Descent -250 /CapHeight 700 /StemV 80 /FontFile2 6 0 R >>");
            objects[5] = Stream("/Length1 " + font.Data.Length, font.Data);
            var cmap = new StringBuilder("/CIDInit /ProcSet findresource begin 12 dict begin begincmap\n/CIDSystemInfo << /Registry (Adobe) /Ordering (UCS) /Supplement 0 >> def\n/CMapName /Adobe-Identity-UCS def /CMapType 2 def\n1 begincodespacerange <0000> <FFFF> endcodespacerange\n");
            foreach (var chunk in used.Select((pair, i) => new { pair, i }).GroupBy(x => x.i / 100))
            {
                cmap.AppendFormat("{0} beginbfchar\n", chunk.Count());
                foreach (var x in chunk)
                    cmap.AppendFormat("<{0:X4}> <{1:X4}>\n", x.pair.Key, (int)x.pair.Value);
                cmap.Append("endbfchar\n");
            }
            cmap.Append("endcmap CMapName currentdict /CMapResource defineresource pop end end\n");
            objects[6] = Stream("", Ascii(cmap.ToString()));

            using (var file = new FileStream(fileName, FileMode.Create))
            {
                var offsets = new List<long>();
                Write(file, "%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(file.Position);
                    Write(file, (i + 1) + " 0 obj\n");
                    file.Write(objects[i], 0, objects[i].Length);
                    Write(file, "\nendobj\n");
                }
                long xref = file.Position;
                Write(file, string.Format("xref\n0 {0}\n0000000000 65535 f \n", objects.Count + 1));
                foreach (long offset in offsets)
                    Write(file, offset.ToString("D10") + " 00000 n \n");
                Write(file, string.Format("trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{1}\n%%EOF\n", objects.Count + 1, xref));
            }
        }

        private void NewPage(List<int> pageIds, StringBuilder content, List<int> images, ref int y)
        {
            int contents = Add(Stream("", Ascii(content.ToString())));
            string xobjects = string.Concat(images.Select((id, i) => string.Format("/Im{0} {1} 0 R ", i + 1, id)));
            pageIds.Add(Add(Ascii(string.Format("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {0} {1}] /Resources << /Font << /F1 3 0 R >> /XObject << {2}>> >> /Contents {3} 0 R >>", Width, Height, xobjects, contents))));
            content.Clear();
            images.Clear();
            y = Height - Margin;
        }

        private int Add(byte[] body)
        {
            objects.Add(body);
            return objects.Count;
        }

        /// <summary>
        /// Streams go out with no filter, so pictures and page content are stored uncompressed.
        /// FastReport's PDF export compresses them by default.
        /// </summary>
        private static byte[] Stream(string dictionary, byte[] data)
        {
            byte[] head = Ascii(string.Format("<< {0} /Length {1} >>\nstream\n", dictionary, data.Length));
            return head.Concat(data).Concat(Ascii("\nendstream")).ToArray();
        }

        private static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Ascii(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>The parts of a TrueType file the writer needs: the character map and the advance widths.</summary>
        private class TrueTypeFont
        {
            public readonly byte[] Data;
            private readonly Dictionary<char, int> glyphs = new Dictionary<char, int>();
            private readonly int[] advances;
            private readonly int unitsPerEm;

            public TrueTypeFont(string path)
            {
                Data = File.ReadAllBytes(path);
                var tables = new Dictionary<string, int>();
                for (int i = 0; i < U16(4); i++)
                    tables[Encoding.ASCII.GetString(Data, 12 + 16 * i, 4)] = (int)U32(12 + 16 * i + 8);
                unitsPerEm = U16(tables["head"] + 18);
                advances = new int[U16(tables["hhea"] + 34)];
                for (int i = 0; i < advances.Length; i++)
                    advances[i] = U16(tables["hmtx"] + 4 * i);
                int cmap = tables["cmap"];
                for (int i = 0; i < U16(cmap + 2); i++)
                {
                    int record = cmap + 4 + 8 * i, sub = cmap + (int)U32(record + 4);
                    if (U16(record) != 3 || U16(record + 2) != 1 || U16(sub) != 4)
                        continue;
                    int segments = U16(sub + 6) / 2;
                    int ends = sub + 14, starts = ends + 2 * segments + 2, deltas = starts + 2 * segments, ranges = deltas + 2 * segments;
                    for (int s = 0; s < segments; s++)
                    {
                        int start = U16(starts + 2 * s), delta = U16(deltas + 2 * s), range = U16(ranges + 2 * s);
                        for (int c = start; c <= U16(ends + 2 * s) && c != 0xFFFF; c++)
                        {
                            int glyph = range == 0 ? c : U16(ranges + 2 * s + range + 2 * (c - start));
                            glyphs[(char)c] = glyph == 0 ? 0 : (glyph + delta) & 0xFFFF;
                        }
                    }
                }
            }

            public int Glyph(char c)
            {
                return glyphs.TryGetValue(c, out int glyph) ? glyph : 0;
            }

            public int Width(int glyph)
            {
                return advances[Math.Min(glyph, advances.Length - 1)] * 1000 / unitsPerEm;
            }

            private int U16(int at)
            {
                return Data[at] << 8 | Data[at + 1];
            }

            private uint U32(int at)
            {
                return (uint)(U16(at) << 16 | U16(at + 2));
            }
        }
    }
}

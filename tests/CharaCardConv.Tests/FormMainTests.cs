using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace CharaCardConv.Tests
{
    /// <summary>
    /// Drives FormMain as the program does: a card on the command line of a started process, a
    /// card dropped onto the window, and Ctrl+A. The tests share one class so that they never
    /// change the working folder, where the converted card is written, at the same time.
    /// </summary>
    public class FormMainTests : IDisposable
    {
        // The 8-byte signature and an empty IEND chunk: all that ReadFile reads of the image.
        private static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0, 0x49, 0x45, 0x4E, 0x44, 0xAE, 0x42, 0x60, 0x82 };

        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and form.
        /// </summary>
        private readonly TestForm form = new TestForm();

        public FormMainTests()
        {
            Directory.CreateDirectory(this.folder);
            // The converted card is written into the working folder, so each test points it at its
            // own empty folder.
            Environment.CurrentDirectory = this.folder;
        }

        public void Dispose()
        {
            this.form.Dispose();
            // The folder stops being the working folder before it is deleted.
            Environment.CurrentDirectory = Path.GetTempPath();
            Directory.Delete(this.folder, true);
        }

        [Fact]
        public void StartConvertsTheCardNamedOnTheCommandLine()
        {
            File.WriteAllBytes("card.png", FormMainTests.Card());
            // Converting changes only the type and both version strings, so the expected card is
            // built with those values.
            byte[] expected = FormMainTests.Card(type: "【KoiKatuChara】", version: "0.0.5");
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CharaCardConv.exe");
            // The exe path is quoted so that a path with spaces stays one argument.
            using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" card.png") { UseShellExecute = false }))
            {
                // Waits at most 600 × 100 ms = 60 s. The length check makes sure the output is
                // complete, not just present.
                for (int i = 0; i < 600 && !(File.Exists("KKconv_card.png") && new FileInfo("KKconv_card.png").Length == expected.Length); i++)
                {
                    Thread.Sleep(100);
                }
                // The window stays open after converting, so the process is ended here.
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            Assert.Equal(expected, File.ReadAllBytes("KKconv_card.png"));
        }

        [Fact]
        public void DropListsTheDetailsAndWritesTheConvertedCard()
        {
            File.WriteAllBytes("card.png", FormMainTests.Card());
            this.form.Drop("card.png");
            string text = this.form.Controls[0].Text;
            Assert.Contains("名前/name= 青井 Mio , 愛称/nickname= Mimi", text);
            Assert.Contains("性別/sex = 女/female", text);
            Assert.Contains("性格/personality= ボーイッシュ (pID=7)", text);
            Assert.Contains("個性/attribute: a0, a5, a10, a15, a20, \r\n", text);
            Assert.Contains(": Alice > Bob\r\n", text);
            Assert.Contains("書き込み完了 / done.", text);
            Assert.Equal(FormMainTests.Card(type: "【KoiKatuChara】", version: "0.0.5"), File.ReadAllBytes("KKconv_card.png"));
        }

        [Fact]
        public void ListsIllegalSexUnknownPersonalityAndMissingAuthorHistory()
        {
            File.WriteAllBytes("card.png", FormMainTests.Card(sex: 2, personality: 44, author: false));
            this.form.Drop("card.png");
            string text = this.form.Controls[0].Text;
            Assert.Contains("性別/sex= illegal value", text);
            Assert.Contains("性格/personality= 不明/UNKNOWN (pID=44)", text);
            Assert.Contains("no Author history", text);
        }

        [Fact]
        public void RefusesWhatItCannotConvert()
        {
            byte[] cut = FormMainTests.Card();
            // Cutting 60 bytes removes the 41-byte author history and the last attributes, so
            // reading runs past the end.
            Array.Resize(ref cut, cut.Length - 60);
            this.Refuses(Encoding.UTF8.GetBytes("not an image"), "PNGファイルではありません / not a PNG file.");
            this.Refuses(FormMainTests.Png, "キャラカードじゃない！ / Not a character card!");
            this.Refuses(FormMainTests.Card(type: "【KoiKatuChara】"), "Not a KKS character card!");
            this.Refuses(FormMainTests.Card(type: "【KoiKatuCharaMoon】"), "UNKNOWN card type");
            this.Refuses(FormMainTests.Card(header: 101), "Scene Data ?");
            this.Refuses(FormMainTests.Card(version: "0.0.7"), "[Chara Info] UNKNOWN version= 7", "Parameter versionがおかしい/version number is wrong");
            this.Refuses(cut, "エラー発生 / Error occurred.");
            // Three bytes are shorter than the 8-byte signature.
            this.Refuses(new byte[] { 0x89, 0x50, 0x4E }, "エラー発生 / Error occurred.");
            this.form.Drop("missing.png");
            Assert.Contains("エラー発生 / Error occurred.", this.form.Controls[0].Text);
        }

        [Fact]
        public void CtrlASelectsAllTextOfTheFocusedTextBox()
        {
            File.WriteAllText("note.txt", "not an image");
            this.form.Drop("note.txt");
            TextBox textBox = (TextBox)this.form.Controls[0];
            this.form.ActiveControl = textBox;
            Assert.True(this.form.Key(Keys.Control | Keys.A));
            // Without this check, an empty text box would pass the equality below.
            Assert.NotEqual(string.Empty, textBox.SelectedText);
            Assert.Equal(textBox.Text, textBox.SelectedText);
        }

        private void Refuses(byte[] file, params string[] messages)
        {
            File.WriteAllBytes("bad.png", file);
            this.form.Drop("bad.png");
            foreach (string message in messages)
            {
                Assert.Contains(message, this.form.Controls[0].Text);
            }
            // Refused input must never produce a KKconv_ file. The first message labels the
            // failure.
            Assert.False(File.Exists("KKconv_bad.png"), messages[0]);
        }

        /// <summary>
        /// Builds a card in the layout that ReadFile reads: the image, the header, the block-header
        /// entry, the Parameter data with 23 attributes (every fifth set true) and the author history.
        /// </summary>
        private static byte[] Card(int header = 100, string type = "【KoiKatuCharaSun】", string version = "0.0.6", byte sex = 1, byte personality = 7, bool author = true)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(FormMainTests.Png);
            writer.Write(header);
            // BinaryWriter gives this string its own length prefix, unlike the strings written
            // through Put.
            writer.Write(type);
            writer.Write("0.0.0");
            FormMainTests.Put(writer, "name", "Parameter", "version", version);
            FormMainTests.Put(writer, "version", version, "sex", sex, "exType", (byte)0, "lastname", "青井", "firstname", "Mio", "nickname", "Mimi", "callType", (byte)0xFF, "personality", personality);
            // In MessagePack, 0xDE and a big-endian 16-bit count (0x0017 = 23) open the map of the
            // 23 attributes that follow.
            FormMainTests.Put(writer, "bloodType", (byte)0, "birthMonth", (byte)1, "birthDay", (byte)1, "attribute", new byte[] { 0xDE, 0x00, 0x17 });
            for (int i = 0; i < 23; i++)
            {
                // 0xC3 is true and 0xC2 is false, so a0, a5, a10, a15 and a20 are set.
                FormMainTests.Put(writer, "a" + i, (byte)(i % 5 == 0 ? 0xC3 : 0xC2));
            }
            if (author)
            {
                // 0x92 opens a two-element array. The second one holds the names listed as "Alice
                // > Bob".
                FormMainTests.Put(writer, "marco.authordata", (byte)0x92, new byte[12], (byte)0x92, "Alice", "Bob");
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Writes each string as a short string (0xA0 plus its UTF-8 length, then its bytes) and
        /// bytes as they are.
        /// </summary>
        private static void Put(BinaryWriter writer, params object[] parts)
        {
            foreach (object part in parts)
            {
                if (part is string text)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text);
                    // This prefix only holds up to 31 bytes. Every string passed here is shorter.
                    writer.Write((byte)(0xA0 + bytes.Length));
                    writer.Write(bytes);
                }
                else if (part is byte value)
                {
                    writer.Write(value);
                }
                else
                {
                    // Any other part must be a byte array, or this cast throws.
                    writer.Write((byte[])part);
                }
            }
        }

        private class TestForm : FormMain
        {
            public void Drop(string path)
            {
                // Calls the drop handler directly with a file list, with no real drag.
                this.OnDragDrop(new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { path }), 0, 0, 0, DragDropEffects.All, DragDropEffects.All));
            }

            public bool Key(Keys keyData)
            {
                return this.ProcessDialogKey(keyData);
            }
        }
    }
}

/*
 * Converts a character card (a PNG image followed by appended data) into a copy three bytes
 * shorter, with several version bytes lowered, and reports each step in a text box. A path arrives
 * from the command line or a drag-and-drop and goes to ReadFile. ReadFile uses GetPngSize to skip
 * past the image and checks the card type with a BinaryReader. It then rereads the whole file into
 * a byte array and walks it with raw pointers. SearchBytePattern finds fixed byte sequences and
 * CheckRange guards each pointer read by throwing, which ReadFile's catch turns into an error
 * line. When the static charInfo flag is set, character details are printed before the conversion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CharaCardConv
{
    /// <summary>
    /// Window whose only child is a read-only text box that serves as both the drop target and the
    /// log of each conversion.
    /// </summary>
    public class FormMain : Form
    {
        /// <summary>
        /// When true, ReadFile parses and prints the character details block before converting.
        /// Because it is static, the setting is shared by every instance and applies to each file
        /// read afterwards.
        /// </summary>
        public static bool charInfo = true;
        private IContainer components;

        /// <summary>
        /// Sole output surface: ReadFile clears it at the start of each file and appends every
        /// message to it.
        /// </summary>
        private TextBox Textbox;

        /// <summary>
        /// A file given on the command line is converted immediately once the controls exist.
        /// </summary>
        public FormMain()
        {
            this.InitializeComponent();
            // Element 0 of GetCommandLineArgs is the program itself, so element 1 is the first
            // real argument; any further arguments are ignored.
            string[] commandLineArgs = Environment.GetCommandLineArgs();
            if (commandLineArgs != null && commandLineArgs.Length > 1 && !string.IsNullOrEmpty(commandLineArgs[1]))
            {
                this.ReadFile(commandLineArgs[1]);
            }
        }

        /// <summary>
        /// Ctrl+A is handled here so that it selects all text in whichever text box actually has
        /// focus. Every other key goes to the default handling.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == (Keys.A | Keys.Control) && FormMain.GetRealActiveControl(this) is TextBox textBox)
            {
                textBox.SelectAll();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }
        
        /// <summary>
        /// Descends through nested containers to the innermost focused control. Where a container
        /// has no active control, the container itself is returned.
        /// </summary>
        private static Control GetRealActiveControl(ContainerControl parentControl)
        {
            Control activeControl = parentControl.ActiveControl;
            if (activeControl == null)
            {
                return parentControl;
            }
            ContainerControl containerControl = activeControl as ContainerControl;
            if (containerControl != null)
            {
                return FormMain.GetRealActiveControl(containerControl);
            }
            return activeControl;
        }

        /// <summary>
        /// Only the first dropped file is converted; any others in the same drop are ignored.
        /// </summary>
        private void FormMain_DragDrop(object sender, DragEventArgs e)
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, false);
            if (files != null && files.Length != 0 && !string.IsNullOrEmpty(files[0]))
            {
                this.ReadFile(files[0]);
            }
        }

        /// <summary>
        /// Accepts any drag carrying file-drop data, without checking the extension. Validation
        /// happens later, in ReadFile.
        /// </summary>
        private void FormMain_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = (e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.All : DragDropEffects.None);
        }
        

        /// <summary>
        /// Returns true only when the output file has been written. Every rejection appends a
        /// message and returns false. Any exception, including the IndexOutOfRangeException from
        /// CheckRange, lands in the catch at the end, which prints a generic error.
        /// </summary>
        private unsafe bool ReadFile(string path)
        {
            // Clears the log, so the text box only ever shows the most recent file.
            this.Textbox.Text = string.Empty;
            List<string> infomsg = new List<string>();
            this.Textbox.AppendText("[キャラカード変換 / Convert KKS character card for KK]\r\n\r\n  変換元/source file = " + Path.GetFileName(path));
            // Only the file name is kept, so the output is written relative to the current working
            // directory, not beside the source. For example, a dropped card.png becomes
            // KKconv_card.png.
            string outpath = "KKconv_" + Path.GetFileName(path);

            try
            {
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                using (BinaryReader binaryReader = new BinaryReader(fileStream, Encoding.UTF8))
                {
                    // GetPngSize restores the stream position, so this seek starts from the
                    // beginning of the file and lands just after the image's final chunk.
                    long pngSize = FormMain.GetPngSize(binaryReader);
                    if (pngSize != 0L)
                    {
                        binaryReader.BaseStream.Seek(pngSize, SeekOrigin.Current);
                        // A PNG with nothing after its image data has no card payload.
                        if (binaryReader.BaseStream.Position == binaryReader.BaseStream.Length)
                        {
                            this.Textbox.AppendText("\r\n\r\n  キャラカードじゃない！ / Not a character card!");
                            return false;
                        }
                    }
                    else
                    {
                        this.Textbox.AppendText("\r\n\r\n  PNGファイルではありません / not a PNG file.");
                        return false;
                    }
              
                        string type = null;
                        // first card type string
                        if (binaryReader.ReadInt32() <= 100)
                        {
                            type = binaryReader.ReadString();
                            Textbox.AppendText("\r\n\r\nCardType =" + type + "\r\n");
                            // Only the one type string in the second group passes. The listed
                            // types and any unlisted string all stop processing.
                            switch (type)
                            {
                                case "【AIS_Chara】":
                                case "【AIS_Clothes】":
                                case "【AIS_Housing】":
                                case "【AIS_Studio】":
                                case "【EroMakeChara】":
                                case "【EroMakeClothes】":
                                case "【EroMakeMap】":
                                case "【EroMakePose】":
                                case "【EroMakeHScene】":
                                case "【KoiKatuClothes】":
                                case "【KoiKatuChara】":
                                    Textbox.AppendText("  サンシャインのキャラカードじゃない！ / Not a KKS character card!");
                                    return false;
                                case "【KoiKatuCharaSun】":
                                    // A second length-prefixed string follows that type and is
                                    // shown as its version.
                                    string ver = binaryReader.ReadString();
                                    Textbox.AppendText("  version= " + ver + "\r\n\r\n");
                                    break;
                                default:
                                    Textbox.AppendText("  UNKNOWN card type");
                                    return false;
                            }
                        }
                        else
                        {
                            Textbox.AppendText("\r\n\r\n  Scene Data ?");
                            return false;
                        }

                        // The whole file is read again into memory so pointers can scan it from
                        // byte 0, including the PNG part. The output buffer is exactly three bytes
                        // shorter than the input, matching the three bytes dropped further down.
                        byte[] inbin = File.ReadAllBytes(path);
                        byte[] outbin = new byte[binaryReader.BaseStream.Length - 3];


                        fixed (byte* p0in = inbin)
                        {
                
                            byte* ipos = p0in;
                            byte* endp = p0in + inbin.Length;
                            byte a;
               

                        //キャラ情報ブロックにスキップ
                        if( charInfo == true)
                            {
                                byte[] lastname_str_pat = { 0x6c, 0x61, 0x73, 0x74, 0x6e, 0x61, 0x6d, 0x65 };
                                // The details block is located by searching from the start of the
                                // file. If it is missing, the method returns false without any
                                // message and without converting.
                                ipos = SearchBytePattern(ipos, endp, lastname_str_pat);
                                if (ipos == null) { return false; }

                                // The version byte sits 15 bytes before the match. Values other
                                // than 0x35 and 0x36 are reported as a - 0x30, so 0x37 shows as 7;
                                // parsing continues either way.
                                ipos -= 15;
                                CheckRange(p0in, endp, ipos, 1);
                                a = *ipos++;
                                if ( a != 0x35 && a != 0x36) { infomsg.Add(string.Format("[Chara Info] UNKNOWN version= {0}", a - 0x30)); }

                                ipos += 4;
                                CheckRange(p0in, endp, ipos, 1);
                                // Byte 0 means male and 1 means female; any other value leaves
                                // type_sex at 2, which is later reported as illegal.
                                a = *ipos++;
                                int type_sex = 2;
                                if (a == 00) { type_sex = 0;}
                                else if (a == 0x01) { type_sex = 1;}

                                ipos += 9; //00 cc cc e1 07 0a c4
                                ipos += 8; //lastname

                                int ag_len;
                                CheckRange(p0in, endp, ipos, 1);
                                // Length rule used for each name: a byte below 0xC0 gives a - 0xA0
                                // bytes (0xA5 gives 5), 0xC0 gives an empty name, and anything
                                // above reads the length from the next byte. A byte below 0xA0
                                // gives a negative length, which CheckRange rejects with a throw.
                                a = *ipos++;
                                if (a < 0xC0)　{ ag_len = a - 0xA0; }
                                else if( a == 0xC0)　{ ag_len = 0; }
                                else { CheckRange(p0in, endp, ipos, 1); ag_len = *ipos++; }
                                CheckRange(p0in, endp, ipos, ag_len);

                                string lastname = System.Text.Encoding.UTF8.GetString(ipos, ag_len);
                                // Jumps from the end of the last name to the length byte of the
                                // first name using the fixed gap.
                                ipos += ag_len + 10;// firstname +  cc cc 100 cc dd ee 01
                                CheckRange(p0in, endp, ipos, 1);

                                a = *ipos++;

                                if (a < 0xC0)　{ ag_len = a - 0xA0; }
                                else if (a == 0xC0)　{ ag_len = 0; }
                                else { CheckRange(p0in, endp, ipos, 1); ag_len = *ipos++; }
                                CheckRange(p0in, endp, ipos, ag_len);

                                string firstname = System.Text.Encoding.UTF8.GetString(ipos, ag_len);
                                // Same fixed-gap jump, from the end of the first name to the
                                // nickname's length byte.
                                ipos += ag_len + 9 ;// nickname
                                CheckRange(p0in, endp, ipos, 1);

                                a = *ipos++;

                                if (a < 0xC0) { ag_len = a - 0xA0; }
                                else if (a == 0xC0) { ag_len = 0; }
                                else { CheckRange(p0in, endp, ipos, 1); ag_len = *ipos++; }
                                CheckRange(p0in, endp, ipos, ag_len);

                                string nickname = System.Text.Encoding.UTF8.GetString(ipos,ag_len); 
                     
                                infomsg.Add("[Chara Info]");
                                infomsg.Add("  名前/name= " + lastname + " "  + firstname + " , 愛称/nickname= " + nickname);

                                if( type_sex == 2 ) { infomsg.Add("  性別/sex= illegal value"); }
                                else {
                                    infomsg.Add("  性別/sex = " + (type_sex == 0 ? "男/male" : "女/female")); 
                                }
                                // ag_len still holds the nickname length here, so this steps over
                                // the nickname plus a fixed 22-byte gap to reach the personality
                                // byte.
                                ipos += ag_len + 22;

                                //性格
                                CheckRange(p0in, endp, ipos, 1);
                                // Personality IDs 0 to 43 map to names; any other value is shown
                                // as unknown, with its number printed alongside.
                                int personality = *ipos++;
                                string personality_name = null;
                                switch (personality)
                                {
                                    case  0: personality_name = "セクシー"; break;
                                    case  1: personality_name = "お嬢様"; break;
                                    case  2: personality_name = "高飛車"; break;
                                    case  3: personality_name = "後輩キャラ"; break;
                                    case  4: personality_name = "ミステリアス"; break;
                                    case  5: personality_name = "電波"; break;
                                    case  6: personality_name = "大和撫子"; break;
                                    case  7: personality_name = "ボーイッシュ"; break;
                                    case  8: personality_name = "純真無垢"; break;
                                    case  9: personality_name = "単純"; break;
                                    case 10: personality_name = "邪気眼"; break;
                                    case 11: personality_name = "母性的"; break;
                                    case 12: personality_name = "姉御肌"; break;
                                    case 13: personality_name = "ギャル"; break;
                                    case 14: personality_name = "不良少女"; break;
                                    case 15: personality_name = "野性的"; break;
                                    case 16: personality_name = "意識高いクール"; break;
                                    case 17: personality_name = "ひねくれ"; break;
                                    case 18: personality_name = "不幸少女"; break;
                                    case 19: personality_name = "文学少女"; break;
                                    case 20: personality_name = "モジモジ"; break;
                                    case 21: personality_name = "正統派ヒロイン"; break;
                                    case 22: personality_name = "ミーハー"; break;
                                    case 23: personality_name = "オタク少女"; break;
                                    case 24: personality_name = "ヤンデレ"; break;
                                    case 25: personality_name = "ものぐさ"; break;
                                    case 26: personality_name = "無口"; break;
                                    case 27: personality_name = "意地っ張り"; break;
                                    case 28: personality_name = "のじゃっ子"; break;
                                    case 29: personality_name = "素直クール"; break;
                                    case 30: personality_name = "気さく"; break;
                                    case 31: personality_name = "勝ち気"; break;
                                    case 32: personality_name = "誠実"; break;
                                    case 33:  personality_name = "艶やか"; break;
                                    case 34:  personality_name = "帰国子女"; break;
                                    case 35:  personality_name = "方言娘"; break;
                                    case 36:  personality_name = "Sッ気"; break;
                                    case 37:  personality_name = "無感情"; break;
                                    case 38:  personality_name = "几帳面"; break;
                                    case 39:  personality_name = "島っ娘"; break;
                                    case 40:  personality_name = "高潔"; break;
                                    case 41:  personality_name = "ボクっ娘"; break;
                                    case 42:  personality_name = "天真爛漫"; break;
                                    case 43:  personality_name = "ノリノリ"; break;
                                    default:  personality_name = "不明/UNKNOWN"; break;
                                }
                                ipos += 10 ;

                                ipos++; // version
                                ipos += 11;  //a= blood type

                                CheckRange(p0in, endp, ipos, 1);
                                byte blood = *ipos++;
                                ipos += 9; // 1byte bron year,2byte bron month, 

                                CheckRange(p0in, endp, ipos, 1);
                                byte blood2 = *ipos++;

                                infomsg.Add(string.Format("  性格/personality= {0} (pID={1})", personality_name, personality));

                                // Walks a fixed 23 entries after the attribute marker. Each entry
                                // has a length byte (n = b - 0xA0) followed by n bytes. The
                                // entry's text is kept only when the byte after those n bytes is
                                // 0xC3; that tag byte is always skipped. For example, 0xA6
                                // followed by six bytes and then 0xC3 adds a six-byte name.
                                int histry_num = 23 ; // count of attribute 
                                string attribute_str = " ";
                                byte[] attribute_str_pat = { 0xa9, 0x61,0x74,0x74,0x72, 0x69, 0x62, 0x75, 0x74, 0x65};
                                ipos = SearchBytePattern(ipos, endp, attribute_str_pat);
                                ipos += attribute_str_pat.Length + 3;
                                for ( int i = 0; i < histry_num; i++)
                                {
                                    CheckRange(p0in, endp, ipos, 1);
                                    int n = *ipos++;
                                    n = n - 0xa0;
                                    ipos += n;
                                    CheckRange(p0in, endp, ipos, 1);
                                    if (*ipos == 0xc3) { // check next tag
                                        ipos -= n;
                                        CheckRange(p0in, endp, ipos, n);
                                        attribute_str += System.Text.Encoding.UTF8.GetString(ipos, n);
                                        attribute_str += ", ";
                                        ipos += n;
                                    }
                                    ipos+=1;
                                }
                                infomsg.Add("  個性/attribute:" + attribute_str);


                                // Author history is optional: if this marker is absent, a "no
                                // Author history" line is printed instead of failing.
                                byte[] author_str_pat = { 0xb0, 0x6d, 0x61, 0x72, 0x63, 0x6f, 0x2e,0x61,0x75, 0x74, 0x68, 0x6F, 0x72, 0x64, 0x61, 0x74, 0x61, 0x92 };
                                ipos = SearchBytePattern(ipos, endp, author_str_pat);

                                if (ipos != null)
                                {
                                    ipos += author_str_pat.Length + 12;
                                    CheckRange(p0in, endp, ipos, 1);
                            
                                    a = *ipos++;
                     
                                    // A byte of 0x99 or below gives the name count as a - 0x90, so
                                    // 0x93 gives three names. Each name uses the same b - 0xA0
                                    // length rule, and names are joined with " > ". A larger byte
                                    // is reported as an unknown format.
                                    if (a <= 0x99)
                                    {
                                        histry_num = a - 0x90;
                                        string msg = "  Author histroy: ";
                                        for (int fg = 0; fg < histry_num; fg++)
                                        {
                                            CheckRange(p0in, endp, ipos, 1);
                                            int n = *ipos++;
                                            n = n - 0xa0;
                                            CheckRange(p0in, endp, ipos, n);
                                            msg += System.Text.Encoding.UTF8.GetString(ipos, n);
                                            if (fg + 1 != histry_num) { msg += " > "; }
                                            ipos += n;
                                        }
                                        infomsg.Add(msg);
                                    }
                                    else { infomsg.Add("UNKNOWN format > Author history"); }
                                }
                                else { infomsg.Add("  no Author history"); }
                               
                                infomsg.Add("\n");
                                // The collected details are written in one pass, so a failure
                                // partway through the block prints none of them.
                                foreach ( string s in infomsg ) { Textbox.AppendText(s + "\r\n"); }
                            }

                      

                            // find Parameter signture 
                            ipos = p0in;
                            byte[] cardtype_str_pat = { 0x80,0x90,0x4B,0x6F,0x69,0x4B,0x61,0x74,0x75,0x43,0x68,0x61,0x72,0x61,0x53,0x75,0x6E,0xE3,0x80,0x91 };
                            ipos = SearchBytePattern(ipos, endp, cardtype_str_pat);



                            if (ipos == null) { 
                                Textbox.AppendText("\r\n  【KoiKatuCharaSun】が見つからん/can not find");
                                return false;
                            }
                    
                            // With a 20-byte pattern, ipos ends 14 bytes past the match start.
                            // Everything before that point is copied unchanged.
                            ipos += cardtype_str_pat.Length - 6;
                                    
                            for ( int i = 0; i < ipos - p0in; i++ ) { outbin[i] = inbin[i]; }
                            // The byte 2 before the match start must be 0x15. It is written to the
                            // output as 0x12, three less, matching the three bytes skipped just
                            // below.
                            ipos -= 16;
                            CheckRange(p0in, endp, ipos, 1);
                            a = *ipos;
                            if (a != 0x15)
                            {
                                Textbox.AppendText("\r\n  【KoiKatuCharaSun】のサイズがおかしい/size data is strange");
                                return false;
                            }
                            outbin[ipos - p0in] = 0x12;

                            ipos += 16; // skip sctring size and Studio card flag;
                            // These three input bytes are never copied. From here on every input
                            // offset i lands at output offset i - 3.
                            ipos += 3;

                            // Change to KK version
                            byte* pos0 = ipos;
                            byte[] para0= { 0xA4, 0x6E, 0x61, 0x6D, 0x65, 0xA9, 0x50, 0x61, 0x72, 0x61, 0x6D, 0x65, 0x74, 0x65, 0x72 };
                            ipos = SearchBytePattern(ipos, endp, para0);
                            // The byte 13 past the end of this marker must be 0x36. It is copied
                            // shifted, with the bytes before it, and then overwritten with 0x35 in
                            // the output.
                            ipos += para0.Length + 8 + 5;
                            CheckRange(p0in, endp, ipos, 1);
                            a = *ipos;
                            for (int i = (int)(pos0 - p0in); i < ipos - p0in; i++) { outbin[i-3] = inbin[i]; }
                            if (a != 0x36)
                            {
                                Textbox.AppendText("\r\n  【Parameter versionがおかしい/version number is wrong");
                                return false;
                            }
                            // The subtraction of 3 applies the same shift used by the copy loop
                            // above.
                            outbin[ipos - p0in - 3] = 0x35; // Convert "Paramer" version
                            ipos++;

                            pos0 = ipos;
                            // A second version byte, 5 before the end of this marker, gets the
                            // same check: it must be 0x36 and becomes 0x35 in the output.
                            byte[] para1 = { 0xA7, 0x76, 0x65, 0x72, 0x73, 0x69, 0x6f, 0x6e , 0xA5, 0x30, 0x2e, 0x30, 0x2e, 0x36, 0xA3, 0x73, 0x65, 0x78 };
                            ipos = SearchBytePattern(ipos, endp, para1);
                            ipos +=  para1.Length - 5;
                            CheckRange(p0in, endp, ipos, 1);
                            a = *ipos;
                            for (int i = (int)(pos0 - p0in); i < ipos - p0in; i++) { outbin[i-3] = inbin[i]; }
                            if (a != 0x36)
                            {
                                Textbox.AppendText("\r\n  【ParamVer がおかしい/version number is wrong");
                                return false;
                            }
                            outbin[ipos - p0in - 3] = 0x35; // Convert "ParamVer" version
                            ipos++;

                            // The remainder of the file is copied with the three-byte shift, which
                            // fills the output buffer exactly to its end.
                            for (int i = (int)(ipos - p0in); i < endp - p0in; i++) { outbin[i-3] = inbin[i]; }

                            Textbox.AppendText("\r\n  " + outpath + " に書き込み中 / writing...");
                            // WriteAllBytes overwrites any existing file with the same name.
                            File.WriteAllBytes(outpath, outbin);
                            Textbox.AppendText("\r\n  書き込み完了 / done.");
                            
                          }
                    
                }
            }
            }
            catch
            {
                this.Textbox.AppendText("\r\nエラー発生 / Error occurred.");
                return false;
            }
            return true;
        }


        /// <summary>
        /// PNGファイルサイズ取得
        /// </summary>
        /// <param name="binaryReader"> BinaryReader </param>
        /// <returns> IEND終端までのPNG相対サイズ </returns>
        private static long GetPngSize(BinaryReader binaryReader)
        {
            // Returns the byte count from the current position to the end of the final PNG chunk,
            // or 0 when the first eight bytes are not the PNG signature. The eight signature bytes
            // are compared here as one little-endian UInt64.
            long pngSize = 0L;
            long position = binaryReader.BaseStream.Position;
            try
            {
                if (binaryReader.ReadUInt64() == 0x0A1A0A0D474E5089ul)
                {
                    uint chunkType;
                    do
                    {
                        // Chunk lengths are stored big-endian, so they are byte-swapped. The chunk
                        // type is compared raw, and the type constant is written byte-swapped to
                        // match.
                        uint chunkLength = FormMain.ReverseEndian32(binaryReader.ReadUInt32());
                        chunkType = binaryReader.ReadUInt32();
                        // Skips the chunk data plus its 4-byte CRC. A file that ends before the
                        // terminating chunk makes the next read throw, and the exception passes to
                        // the caller after the finally block runs.
                        binaryReader.BaseStream.Position += chunkLength + 4u;
                    }
                    while (chunkType != 0x444E4549u);
                    pngSize = binaryReader.BaseStream.Position - position;
                }
            }
            finally
            {
                // The position is restored whether or not the signature matched or a read threw,
                // so the caller always seeks relative to where it started.
                binaryReader.BaseStream.Position = position;
            }
            return pngSize;
        }

        /// <summary>
        /// エンディアン反転 32bit
        /// </summary>
        /// <param name="value">値</param>
        ///  <returns>反転した値</returns>
        private static uint ReverseEndian32(uint value)
        {
            // Swaps byte order. For example, a length stored as 00 00 00 0D is read little-endian
            // as 0x0D000000 and returned as 13.
            return (value >> 24 | (value >> 8 & 0xFF00u)) | ((value << 8 & 0xFF0000u) | value << 24);
        }

        /// <summary>
        /// パターン検索
        /// </summary>
        /// <param name="first">探索開始位置</param>
        /// <param name="last">探索終了位置</param>
        /// <param name="pattern">パターン</param>
        /// <returns>見つかった位置、なければnull</returns>
        private static unsafe byte* SearchBytePattern(byte* first, byte* last, byte[] pattern)
        {
            // Moves the end limit back by pattern.Length - 1 so a candidate never starts too close
            // to the end. If that subtraction wraps the pointer past the original end, the method
            // reports no match.
            byte* _last = last;
            if ((last -= (pattern.Length - 1)) > _last)
            { return null; }

            // Linear scan: on each first-byte match, the following bytes are compared until the
            // whole pattern has matched or one byte differs. The start of the first match is
            // returned; a one-byte pattern matches at the first equal byte.
            for (byte* p = first; p < last; p++)
            {
                if (*p == pattern[0])
                {
                    int i = 0;
                    do
                    {
                        if (++i == pattern.Length)
                        {
                            return p;
                        }
                    }
                    while (*(p + i) == pattern[i]);
                }
            }
            return null;
        }

        /// <summary>
        /// 範囲チェック
        /// </summary>
        /// <param name="first">バッファ先頭</param>
        /// <param name="last">バッファ終端</param>
        /// <param name="p">読み取り位置</param>
        /// <param name="count">読み取りバイト数</param>
        private static unsafe void CheckRange(byte* first, byte* last, byte* p, int count)
        {
            // Throws when p is before the buffer, count is negative, or count bytes starting at p
            // would pass last. ReadFile relies on this throw reaching its catch.
            if (p < first || count < 0 || count > last - p)
            {
                throw new IndexOutOfRangeException();
            }
        }




        /// <summary>
        /// Disposes the designer component container, when it exists, before base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds one read-only, multiline, non-wrapping text box that fills the 800x450 client
        /// area and is anchored on all sides, so it resizes with the window. The drag handlers are
        /// wired to both the text box and the form, so a drop anywhere is accepted.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(FormMain));
            this.Textbox = new TextBox();
            base.SuspendLayout();
            this.Textbox.AllowDrop = true;
            this.Textbox.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            this.Textbox.BackColor = SystemColors.Window;
            this.Textbox.Font = new Font("ＭＳ ゴシック", 14.25f, FontStyle.Regular, GraphicsUnit.Point, 128);
            this.Textbox.Location = new Point(0, 0);
            this.Textbox.Multiline = true;
            this.Textbox.Name = "Textbox";
            this.Textbox.ReadOnly = true;
            this.Textbox.ScrollBars = ScrollBars.Both;
            this.Textbox.Size = new Size(800, 450);
            this.Textbox.TabIndex = 0;
            this.Textbox.WordWrap = false;
            this.Textbox.DragDrop += new DragEventHandler(this.FormMain_DragDrop);
            this.Textbox.DragEnter += new DragEventHandler(this.FormMain_DragEnter);
            this.AllowDrop = true;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(800, 450);
            base.Controls.Add(this.Textbox);
            base.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
            base.Name = "FormMain";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "CharaCardConv";
            base.DragDrop += new DragEventHandler(this.FormMain_DragDrop);
            base.DragEnter += new DragEventHandler(this.FormMain_DragEnter);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}

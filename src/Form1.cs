/*
 * Lets a user pick a script file and source NES ROMs, then builds a byte buffer by running the
 * script's steps in order. The script is decoded with a guessed text encoding and split into one
 * process per line. Each process can append whole files, filler bytes or slices of registered
 * source ROMs, apply an IPS patch, check a source's size or write the buffer to disk. The chosen
 * ROMs are registered under initials A, B, C… by SET_FILE lines put in front of the script, so
 * they run before any step that reads them. Failures reach the form as NespException, carrying the
 * script line, or IpsException.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.Collections.Generic;

namespace NesExtendPatchTool
{
    /// <summary>
    /// メインウィンドウ: スクリプトとソースROMを選んで実行する
    /// </summary>
    public partial class Form1 : Form
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Form1()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// スクリプトファイルを選ぶ
        /// </summary>
        private void buttonScript_Click(object sender, EventArgs e)
        {
            // Only stores the chosen path; the file is read later, when Execute is pressed.
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = "All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.textBoxScript.Text = dialog.FileName;
                }
            }
        }

        /// <summary>
        /// ソースROMファイルを選ぶ (選んだ順がイニシャルA, B, C…の順)
        /// </summary>
        private void buttonFiles_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = "NES ROM (*.nes)|*.nes|All files (*.*)|*.*";
                dialog.Multiselect = true;
                // A new selection replaces the whole list, and the list order becomes initials A,
                // B, C… when Nesp is built.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.listBoxFiles.Items.Clear();
                    this.listBoxFiles.Items.AddRange(dialog.FileNames);
                }
            }
        }

        /// <summary>
        /// スクリプトを実行する
        /// </summary>
        private void buttonExecute_Click(object sender, EventArgs e)
        {
            string scriptPath = this.textBoxScript.Text;
            if (string.IsNullOrEmpty(scriptPath))
            {
                MessageBox.Show(this, "Select a script file.", this.Text);
                return;
            }
            try
            {
                byte[] bytes = File.ReadAllBytes(scriptPath);
                // Null from GetCode means no encoding won the guess, so the system default code
                // page is used instead.
                Encoding encoding = GetEncoding.GetCode(bytes) ?? Encoding.Default;
                string script;
                using (var reader = new StreamReader(new MemoryStream(bytes), encoding))
                {
                    script = reader.ReadToEnd();
                }
                Nesp nesp;
                // With no ROMs listed, the script must register its own sources with SET_FILE
                // lines.
                if (this.listBoxFiles.Items.Count == 0)
                {
                    nesp = new Nesp(scriptPath, script);
                }
                else
                {
                    // The list items are copied into a string array because the Nesp constructor
                    // expects paths.
                    var files = new string[this.listBoxFiles.Items.Count];
                    this.listBoxFiles.Items.CopyTo(files, 0);
                    nesp = new Nesp(scriptPath, script, files);
                }
                // Execute only returns the buffer; any file on disk comes from a write step inside
                // the script, so the message reports just the size.
                byte[] result = nesp.Execute();
                MessageBox.Show(this, "Done. The result is " + result.Length + " bytes.", this.Text);
            }
            catch (NespException err)
            {
                string message = "Script error: " + err.ScriptLine;
                if (err.BadCommand) { message += "\nunknown command"; }
                if (err.BadInitialForCommand) { message += "\nthis command takes no initial"; }
                // The underlying error text is added only when the NespException wraps another
                // exception.
                if (err.InnerException != null) { message += "\n" + err.Message; }
                MessageBox.Show(this, message, this.Text);
            }
            catch (IpsException err)
            {
                MessageBox.Show(this, "IPS error: " + err.Message, this.Text);
            }
            catch (IOException err)
            {
                // Because Nesp turns every step error except IpsException into NespException, this
                // mainly catches failures reading the script file itself.
                MessageBox.Show(this, err.Message, this.Text);
            }
        }
    }

    /// <summary>
    /// Holds a parsed script and runs it against one growing List&lt;byte&gt;; mSrcFiles maps an
    /// initial to the full bytes of a source file and is filled and replaced only by SET_FILE
    /// steps, which must run before any CHECK_SIZE or PRG/CHR add that names that initial.
    /// </summary>
    public class Nesp
    {
        public event EventHandler FileRequired;
        /// <summary>スクリプトのファイルパス</summary>
        private string mScriptPath = string.Empty;
        /// <summary>スクリプトのプロセスリスト</summary>
        private NespProcess[] mScriptProcess;
        /// <summary>ソースファイル</summary>
        private Dictionary<string, byte[]> mSrcFiles = new Dictionary<string,byte[]>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="scriptPath">スクリプトのファイルパス</param>
        /// <param name="script">スクリプトの内容</param>
        public Nesp(string scriptPath, string script)
        {
            // The script path is kept so relative file names and the default IPS path can be
            // resolved against its folder.
            mScriptPath = scriptPath;
            this.mScriptProcess = ConvertScript(script);
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="scriptPath">スクリプトのファイルパス</param>
        /// <param name="script">スクリプトの内容</param>
        /// <param name="targetFiles">ソースファイルのファイルパス (順にイニシャルA, B, C…)</param>
        public Nesp(string scriptPath, string script, string[] targetFiles)
        {
            // Builds SET_FILE lines in front of the script text so the sources are loaded first;
            // for ["x.nes", "y.nes"] the prefix is SET_FILE "x.nes", A.SET_FILE "x.nes", then
            // B.SET_FILE "y.nes", one per line.
            string initScript = "";
            for (int i = 0; i < targetFiles.Length; i++)
            {
                string path = targetFiles[i];
                // Only the first file also gets a line with no initial prefix, so it is registered
                // under whatever initial NespProcess gives an unprefixed command, as well as under
                // A.
                if (i == 0) { initScript += "SET_FILE \"" + path + "\"\n"; }
                // Initials follow character codes from 'A', so the third file gets 'C'.
                char initial = (char)('A' + i);
                initScript += initial + ".SET_FILE \"" + path + "\"\n";
            }
            script = initScript + script;
            mScriptPath = scriptPath;
            this.mScriptProcess = ConvertScript(script);
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="scriptPath">スクリプトのファイルパス</param>
        /// <param name="script">スクリプトの内容</param>
        /// <param name="targetPath">ソースファイルのファイルパス</param>
        public Nesp(string scriptPath, string script, string targetPath)
            : this(scriptPath, script, new string[] { targetPath })
        {
        }
        /// <summary>
        /// 文字列をプロセスリストに変換する
        /// </summary>
        /// <param name="script">文字列スクリプト</param>
        /// <returns>プロセスリスト</returns>
        private NespProcess[] ConvertScript(string script)
        {
            // Skips lines that are empty or start with ';'; a line of only spaces is not skipped
            // and is passed to NespProcess.
            List<NespProcess> list = new List<NespProcess>();

            StringReader reader = new StringReader(script);
            string line = reader.ReadLine();
            while (line != null)
            {
                if (string.IsNullOrEmpty(line)) { line = reader.ReadLine(); continue; }
                if (line.StartsWith(";")) { line = reader.ReadLine(); continue; }
                // NespProcess parses the line here, so a malformed line can throw from the
                // constructor, before anything is executed.
                NespProcess process = new NespProcess(line);
                list.Add(process);
                line = reader.ReadLine();
            }
            return list.ToArray();
        }
        /// <summary>スクリプトのプロセスを実行する</summary>
        /// <returns>結果のデータ配列</returns>
        public byte[] Execute()
        {
            // Every run starts from an empty buffer; the same Nesp can be executed again and its
            // steps are replayed from scratch.
            List<byte> data = new List<byte>();
            foreach (NespProcess process in mScriptProcess)
            {
                try
                {
                    StepProcess(process, data);
                }
                catch (IpsException) { throw; }
                catch (Exception e) { throw new NespException(e, process.Line); }
            }
            return data.ToArray();
        }
        /// <summary>
        /// プロセスを一つ実行する
        /// </summary>
        /// <param name="process">プロセス</param>
        /// <param name="data">保存先</param>
        private void StepProcess(NespProcess process, List<byte> data)
        {
            switch (process.ProcessType)
            {
                case ProcessType.Ips:
                    {
                        string patchFile = null;
                        // With no file name, the patch path is the script path with its extension
                        // swapped, e.g. C:\work\game.txt gives C:\work\game.ips; this path skips
                        // GetFullPathFromScriptPath.
                        if (string.IsNullOrEmpty(process.Filename)) { patchFile = Path.ChangeExtension(mScriptPath, "ips"); }
                        else { patchFile = GetFullPathFromScriptPath(process.Filename); }
                        Patch(patchFile, data);
                        break;
                    }
                case ProcessType.AddFile:
                    {
                        string filename = GetFullPathFromScriptPath(process.Filename);
                        byte[] srcData = File.ReadAllBytes(filename);
                        data.AddRange(srcData);
                        break;
                    }
                case ProcessType.AddDummy:
                    {
                        // Appends Size copies of ByteValue; Size 4 with 0xFF appends FF FF FF FF.
                        byte[] srcData = new byte[process.Size];
                        for (int i = 0; i < srcData.Length; i++) { srcData[i] = process.ByteValue; }
                        data.AddRange(srcData);
                        break;
                    }
                case ProcessType.WriteFile:
                    {
                        // The name is passed as written, not resolved against the script's folder,
                        // so a relative name is relative to the process's working directory.
                        WriteFile(process.Filename, data);
                        break;
                    }
                case ProcessType.SetFile:
                    {
                        string initial = process.Initial;
                        // Removing first lets a later SET_FILE replace an initial's data;
                        // Dictionary.Add would throw on a duplicate key.
                        if (mSrcFiles.ContainsKey(initial)) { mSrcFiles.Remove(initial); }
                        string filename = GetFullPathFromScriptPath(process.Filename);
                        byte[] srcData = File.ReadAllBytes(filename);
                        mSrcFiles.Add(initial, srcData);
                        break;
                    }
                case ProcessType.CheckSize:
                    {
                        if (mSrcFiles.ContainsKey(process.Initial))
                        {
                            byte[] srcData = mSrcFiles[process.Initial];
                            // Compares the whole file length, header included, with the expected
                            // size.
                            if (srcData.Length != process.Size) { throw new Exception("CHECK_SIZE error"); }
                            break;
                        }
                        else { throw new Exception("Source File not selected error"); }
                    }
                case ProcessType.Add:
                    {
                        if (mSrcFiles.ContainsKey(process.Initial))
                        {
                            byte[] srcData = mSrcFiles[process.Initial];
                            // The header is parsed from the source's first bytes so the PRG size
                            // can be read for CHR offsets.
                            NesHeader header = new NesHeader(srcData);
                            int addr = process.Addr;
                            if (process.Command.StartsWith("PRG"))
                            {
                                // PRG addresses are relative to PRG data, which starts after the
                                // 16-byte iNES header.
                                addr += 16;
                            }
                            if (process.Command.StartsWith("CHR"))
                            {
                                // CHR data follows the header and all PRG banks of 0x4000 bytes
                                // each; with PrgRom 2, CHR address 0 maps to file offset 0x8010.
                                int prgSize = header.PrgRom * 0x4000;
                                addr += prgSize + 16;
                            }
                            // Commands that start with neither PRG nor CHR use Addr as a raw file
                            // offset.
                            AddData(data, srcData, addr, process.Size);
                            break;
                        }
                        else { throw new Exception("Source File not selected error"); }
                    }
            }
        }
        /// <summary>
        /// データを追加する
        /// </summary>
        /// <param name="dst">追加先</param>
        /// <param name="src">追加元</param>
        /// <param name="srcAddr">追加元のアドレス</param>
        /// <param name="srcSize">追加元のの長さ</param>
        private void AddData(List<byte> dst, byte[] src, int srcAddr, int srcSize)
        {
            // Copies at most srcSize bytes and stops quietly at the end of the source; from a
            // 100-byte source, address 90 and size 20 add only 10 bytes.
            for (int i = 0; i < srcSize; i++)
            {
                int addr = srcAddr + i;
                if (addr >= src.Length) { break; }
                dst.Add(src[addr]);
            }
        }
        /// <summary>
        /// IPSパッチを適用する
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <param name="data">適用データ</param>
        private void Patch(string filename, List<byte> data)
        {
            // Patching works in place on the shared buffer, which may grow so every record fits.
            byte[] patchData = File.ReadAllBytes(filename);
            Ips.Patch(data, patchData);
        }
        /// <summary>
        /// ファイルに書き込む
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <param name="data">書き込むデータ</param>
        private void WriteFile(string filename, List<byte> data)
        {
            if (data != null)
            {
                byte[] rawData = data.ToArray();
                File.WriteAllBytes(filename, rawData);
            }
        }
        /// <summary>
        /// フルパスを作成する
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns>フルパス名</returns>
        private string GetFullPathFromScriptPath(string filename)
        {
            // A name that already resolves, absolute or relative to the working directory, is used
            // unchanged; otherwise it is joined to the script's folder with a backslash, e.g.
            // "a.nes" beside C:\work\s.txt becomes C:\work\a.nes.
            string fullpath = filename;
            if (!File.Exists(filename))
            {
                fullpath = Path.GetDirectoryName(mScriptPath) + "\\" + filename;
            }
            return fullpath;
        }
    }
    /// <summary>
    /// IPSのエラーの例外
    /// </summary>
    public class IpsException : Exception
    {
        /// <summary>
        /// Ips.Patch turns every failure into this type, keeping only the message text.
        /// </summary>
        public IpsException() : base() { }
        public IpsException(string str) : base(str) { }
    }
    /// <summary>
    /// IPSパッチ情報
    /// </summary>
    class PatchInfo
    {
        /// <summary>情報のサイズ</summary>
        public int InfoSize { get; set; }
        /// <summary>パッチする場所</summary>
        public int Addr { get; set; }
        /// <summary>パッチデータ</summary>
        public byte[] Data { get; set; }
        /// <summary>パッチデータのサイズ</summary>
        public int Size { get { if (Data == null) { return 0; } return Data.Length; } }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="ips">IPSデータ</param>
        /// <param name="srcAddr">情報開始位置</param>
        public PatchInfo(byte[] ips, int srcAddr)
        {
            // Reads one IPS record at srcAddr: a 3-byte offset, a 2-byte length, then that many
            // data bytes. A length of 0 marks a run: a 2-byte count and one fill byte follow.
            // InfoSize is how many bytes the record used, 5 plus the length for normal records and
            // 8 for runs, so a 4-byte normal record uses 9.
            int addr = srcAddr;
            this.Addr = ReadInteger3Byte(ips, addr); addr += 3;
            int size = ReadInteger2Byte(ips, addr); addr += 2;
            if (size == 0)
            {
                size = ReadInteger2Byte(ips, addr); addr += 2;
                byte dummyData = ips[addr]; addr++;
                this.Data = new byte[size];
                for (int i = 0; i < this.Data.Length; i++) { Data[i] = dummyData; }
                InfoSize = addr - srcAddr;
            }
            else
            {
                this.Data = new byte[size];
                for (int i = 0; i < this.Data.Length; i++) { Data[i] = ips[addr]; addr++; }
                InfoSize = addr - srcAddr;
            }
        }
        /// <summary>
        /// 2byte分の数値にして返す
        /// </summary>
        /// <param name="data">対象配列</param>
        /// <param name="addr">読み込み位置</param>
        /// <returns>2byte分の数値</returns>
        private int ReadInteger2Byte(byte[] data, int addr)
        {
            // Big-endian: bytes 0x12 0x34 give 0x1234.
            return (data[addr] << 8) + data[addr + 1];
        }
        /// <summary>
        /// 3byte分の数値にして返す
        /// </summary>
        /// <param name="data">対象配列</param>
        /// <param name="addr">読み込み位置</param>
        /// <returns>3byte分の数値</returns>
        private int ReadInteger3Byte(byte[] data, int addr)
        {
            // Big-endian: bytes 0x01 0x02 0x03 give 0x010203.
            return (((data[addr] << 8) + data[addr + 1]) << 8) + data[addr + 2];
        }
    }

    /// <summary>
    /// IPS(パッチ)ファイルの読み書きと適用を行う
    /// </summary>
    public class Ips
    {
        /// <summary>
        /// IPSをパッチする
        /// </summary>
        /// <param name="data">パッチされる対象データ</param>
        /// <param name="patchData">IPSの配列データ</param>
        public static void Patch(List<byte> data, byte[] patchData)
        {
            try
            {
                // Works in three passes: check the framing, find the furthest byte any record
                // writes, pad the buffer with zeros up to that end, then write the records.
                CheckIps(patchData);
                int addr = SearchIpsLast(patchData);
                // A record at 0x1F0 with 0x20 bytes ends at 0x210, so a 0x100-byte buffer is
                // padded with zeros to 0x210 before writing.
                if (addr > data.Count)
                {
                    for (int i = data.Count; i < addr; i++) { data.Add(0); }
                }
                PatchIps(data, patchData);
            }
            catch (Exception err)
            {
                // Any failure, including bad indexes, comes out as IpsException with only the
                // original message.
                throw new IpsException(err.Message);
            }
        }
        /// <summary>
        /// IPSファイルフォーマットかチェックする
        /// </summary>
        /// <param name="patchData">IPSファイルデータ</param>
        private static void CheckIps(byte[] patchData)
        {
            // Needs the five-byte "PATCH" header and a three-byte "EOF" trailer, so a valid file
            // is at least 8 bytes.
            if (patchData == null || patchData.Length < 8 ||
                patchData[0] != 'P' || patchData[1] != 'A' || patchData[2] != 'T' || patchData[3] != 'C' || patchData[4] != 'H' ||
                patchData[patchData.Length - 3] != 'E' || patchData[patchData.Length - 2] != 'O' || patchData[patchData.Length - 1] != 'F')
            {
                throw new Exception("Not IPS file.");
            }
        }
        /// <summary>
        /// IPSの最終位置を探す
        /// </summary>
        /// <param name="patchData">IPSファイルのデータ</param>
        private static int SearchIpsLast(byte[] patchData)
        {
            int result = 0;
            // Records start right after the 5-byte header; the loop runs while more than five
            // bytes remain, so reaching the 3-byte EOF trailer ends it.
            int addr = 5;
            while (addr + 5 < patchData.Length)
            {
                PatchInfo pi;
                try { pi = new PatchInfo(patchData, addr); addr += pi.InfoSize; }
                catch (Exception err) { throw new IpsException("Reading erro PatchInfo.\n" + err.Message); }
                // The end of a record is its offset plus its length, which is the buffer size
                // needed for that write.
                result = Math.Max(result, pi.Addr + pi.Size);
            }
            return result;
        }
        /// <summary>
        /// IPSファイルに沿ってパッチする
        /// </summary>
        /// <param name="data">パッチ対象のデータ</param>
        /// <param name="patchData">IPSファイルのデータ</param>
        private static void PatchIps(List<byte> data, byte[] patchData)
        {
            // Uses the same walk as SearchIpsLast; later records overwrite earlier ones where they
            // overlap.
            int addr = 5;
            while (addr + 5 < patchData.Length)
            {
                PatchInfo pi;
                try { pi = new PatchInfo(patchData, addr); addr += pi.InfoSize; }
                catch (Exception err) { throw new IpsException("Reading erro PatchInfo.\n" + err.Message); }
                for (int i = 0; i < pi.Size; i++)
                {
                    int a = pi.Addr + i;
                    // Indexes are in range because Patch has already padded the buffer to the
                    // furthest record end.
                    data[a] = pi.Data[i];
                }
            }
        }
    }

    /// <summary>
    /// テキストファイルからエンコードを取得する
    /// </summary>
    public static class GetEncoding
    {
        /// <summary>
        /// エンコードを取得する
        /// </summary>
        /// <param name="bytes">テキストデータ配列</param>
        /// <returns>テキストファイルのエンコード</returns>
        public static System.Text.Encoding GetCode(byte[] bytes)
        {
            // Guesses an encoding by tests in a fixed order: binary-looking bytes, pure ASCII,
            // ISO-2022-JP escapes, then a byte-pattern count for Shift_JIS, EUC-JP and UTF-8. Null
            // means no test decided.
            int len = bytes.Length;

            // UTF16などマルチバイト複数文字で何かしらの修飾であることを示すヘッダーを持っているかもしれないため、先に検索する
            byte b1, b2, b3, b4;
            // 特殊文字以外で引っかかっているか検索
            bool isSymbolCharactor = false;
            for (int i = 0; i < len; i++)
            {
                b1 = bytes[i];
                // Control bytes up to 0x06, 0x7F and 0xFF are taken as signs of a non-text or
                // UTF-16 file.
                if (b1 <= 0x06 || b1 == 0x7F || b1 == 0xFF)
                {
                    isSymbolCharactor = true;

                    // マルチバイト文字ならおそらくUTF16
                    if (b1 == 0x00 && i < len - 1 && bytes[i + 1] <= 0x7f) { return System.Text.Encoding.Unicode; }
                }
            }
            // Marker bytes without that pattern give null rather than any guess.
            if (isSymbolCharactor) { return null; }


            // ASCII判定
            bool isAsciiCharactor = true;
            for (int i = 0; i < len; i++)
            {
                b1 = bytes[i];
                // ESC is excluded so ISO-2022-JP text, which is 7-bit, is not taken as ASCII.
                if (b1 == 0x1B || 0x80 <= b1)
                {
                    isAsciiCharactor = false;
                    break;
                }
            }
            if (isAsciiCharactor) { return System.Text.Encoding.ASCII; }


            // ISO-2022-JP系判定
            for (int i = 0; i < len - 2; i++)
            {
                b1 = bytes[i];
                b2 = bytes[i + 1];
                b3 = bytes[i + 2];

                // Any of the listed ISO-2022-JP escape sequences returns code page 50220.
                if (b1 == 0x1B)
                {
                    if (b2 == 0x24 && b3 == 0x40) { return System.Text.Encoding.GetEncoding(50220); }
                    if (b2 == 0x24 && b3 == 0x42) { return System.Text.Encoding.GetEncoding(50220); }
                    if (b2 == 0x28)
                    {
                        if (b3 == 0x42 || b3 == 0x4A) { return System.Text.Encoding.GetEncoding(50220); }
                    }
                    if (b2 == 0x28 && b3 == 0x49) { return System.Text.Encoding.GetEncoding(50220); }
                    if (i < len - 3)
                    {
                        b4 = bytes[i + 3];
                        if (b2 == 0x24 && b3 == 0x28 && b4 == 0x44) { return System.Text.Encoding.GetEncoding(50220); }
                        if (i < len - 5 && b2 == 0x26 && b3 == 0x40 && b4 == 0x1B && bytes[i + 4] == 0x24 && bytes[i + 5] == 0x42)
                        {
                            return System.Text.Encoding.GetEncoding(50220);
                        }
                    }
                }
            }

            int sjisCount = 0, eucCount = 0, utf8Count = 0;

            // SJIS判定
            for (int i = 0; i < len - 1; i++)
            {
                b1 = bytes[i];
                b2 = bytes[i + 1];

                // Counts bytes in valid Shift_JIS lead/trail pairs and skips the trail byte so it
                // is not read again as a lead.
                if ((0x81 <= b1 && b1 <= 0x9F) || (0xE0 <= b1 && b1 <= 0xFC))
                {
                    if ((0x40 <= b2 && b2 <= 0x7E) || (0x80 <= b2 && b2 <= 0xFC))
                    {
                        sjisCount += 2;
                        i++;
                        continue;
                    }
                }
            }

            // EUC判定
            for (int i = 0; i < len - 1; i++)
            {
                b1 = bytes[i];
                b2 = bytes[i + 1];
                // Counts EUC-JP two-byte pairs, half-width kana after 0x8E, and three-byte
                // sequences after 0x8F.
                if (((0xA1 <= b1 && b1 <= 0xFE) && (0xA1 <= b2 && b2 <= 0xFE)) ||
                    (b1 == 0x8E && 0xA1 <= b2 && b2 <= 0xDF))
                {
                    eucCount += 2;
                    i++;
                    continue;
                }
                else if (i < len - 2)
                {
                    b3 = bytes[i + 2];
                    if (b1 == 0x8F && (0xA1 <= b2 && b2 <= 0xFE) && (0xA1 <= b3 && b3 <= 0xFE))
                    {
                        eucCount += 3;
                        i += 2;
                        continue;
                    }
                }
            }

            // UTF8判定
            for (int i = 0; i < len - 1; i++)
            {
                b1 = bytes[i];
                b2 = bytes[i + 1];
                // Counts only two- and three-byte UTF-8 sequences; four-byte ones are not scored.
                if ((0xC0 <= b1 && b1 <= 0xDF) && (0x80 <= b2 && b2 <= 0xBF))
                {
                    utf8Count += 2;
                    i++;
                    continue;
                }
                else if (i < len - 2)
                {
                    b3 = bytes[i + 2];
                    if ((0xE0 <= b1 && b1 <= 0xEF) && (0x80 <= b2 && b2 <= 0xBF) && (0x80 <= b3 && b3 <= 0xBF))
                    {
                        utf8Count += 3;
                        i += 2;
                        continue;
                    }
                }
            }
            // 一番走査が成功した物を返す
            if (eucCount > sjisCount && eucCount > utf8Count) { return System.Text.Encoding.GetEncoding(51932); }
            // A strict maximum is needed; a tie, such as Shift_JIS 4, UTF-8 4 and EUC 0, falls
            // through to null.
            if (sjisCount > eucCount && sjisCount > utf8Count) { return System.Text.Encoding.GetEncoding(932); }
            if (utf8Count > eucCount && utf8Count > sjisCount) { return System.Text.Encoding.UTF8; }

            //それ以外の場合は、nullを返す
            return null;
        }
    }
}

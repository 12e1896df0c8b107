/*
 * Parses one line of NESP script into a settings object. The constructor trims the line and
 * SplitLine breaks it into tokens. A leading one-character token becomes the initial, and a switch
 * on the upper-cased command sets ProcessType plus whichever of Filename, Size, ByteValue or Addr
 * that command needs. Values for DUMMY, COPY and CHECK_SIZE are read as hex, and bank numbers for
 * PRG and CHR as decimal. Every parse failure leaves the constructor as a NespException holding
 * the raw line, flagged when the command name or the initial is the cause.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NesExtendPatchTool
{
    /// <summary>
    /// NESPプロセス
    /// </summary>
    class NespProcess
    {
        /// <summary>
        /// 区切り文字
        /// </summary>
        private char[] TRIM_CHAR = new char[] { ' ', '"' };

        /// <summary>
        /// 分割文字
        /// </summary>
        private char[] SPLIT_CHAR = new char[] { ' ', '.', ':' };

        /// <summary>
        /// プロセスの種類
        /// </summary>
        public ProcessType ProcessType { get; set; }

        /// <summary>
        /// 処理対象スクリプト行
        /// </summary>
        public string Line { get; set; }

        /// <summary>
        /// スクリプトコマンド
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// サイズ(バイト数)
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Byte指定したいサイズ分追加する
        /// </summary>
        public byte ByteValue { get; set; }
        
        /// <summary>
        /// ファイルやフォルダ名
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// デフォルトのイニシャル文字列
        /// </summary>
        const string DEFAULT_INITIAL = "@";

        /// <summary>
        /// イニシャル文字列
        /// </summary>
        private string mInitial = "";
        public string Initial
        {
            get
            {
                string result = mInitial;
                // An unset or empty stored initial reads back as "@". A line with no initial and a
                // line starting with "@" therefore look the same to ThrowExceptionIfSetInitial.
                if (string.IsNullOrEmpty(result)) result = DEFAULT_INITIAL;
                return result;
            }
            set
            {
                this.mInitial = value;
            }
        }

        /// <summary>
        /// アドレス
        /// </summary>
        public int Addr { get; set; }

        /// <summary>
        /// コンストラクタ スクリプトから設定値の読み込み
        /// </summary>
        /// <param name="text">スクリプト</param>
        public NespProcess(string text)
        {
            // A NespException with its flags set passes through; any other failure while parsing,
            // including a format or index error from a missing argument, is reported as a
            // NespException that carries the raw line.
            try
            {
                this.LoadParameterFromScript(text);
            }
            catch (NespException) { throw; }
            catch
            {
                throw new NespException(text);
            }
        }

        /// <summary>
        /// スクリプトから設定の読み込み
        /// </summary>
        /// <param name="text">スクリプト</param>
        private void LoadParameterFromScript(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new Exception("NESP Script error.");
            }
            
            //トリムした命令行
            this.Line = text.Trim();

            //スペース区切りで配列へ分割
            string[] commands = this.SplitLine(this.Line, SPLIT_CHAR);
            // A line of only spaces trims to empty, and SplitLine then returns no tokens, so it
            // fails here.
            if (commands == null || commands.Length < 1)
            {
                throw new Exception("NESP Script error");
            }
            //イニシャル判定
            int i = 0;
            // A first token of exactly one character is taken as the initial, upper-cased: "a PRG
            // 2" gives Initial "A" and command PRG. A longer first token is the command itself.
            if (commands[0].Length == 1)
            {
                this.Initial = commands[0].ToUpper();
                i = 1;
            }
            else
            {
                // Clearing the initial makes the getter report "@".
                this.Initial = "";
                i = 0;
            }
            //コマンドの配列作成
            int paramCount = commands.Length - i;
            // pcommands holds the command and its arguments with any initial removed.
            string[] pcommands = new string[paramCount];
            for (int j = 0; j < paramCount; j++)
            {
                pcommands[j] = commands[j + i];
            }
            // Reached when the line held only a one-character token such as "A", which leaves zero
            // tokens after the initial.
            if (pcommands == null || pcommands.Length < 1)
            {
                throw new Exception("NESP Script error");
            }
            // Command names match in any case, while arguments keep their case.
            this.Command = pcommands[0].ToUpper();
            switch (this.Command)
            {
                // IPS takes either no argument or exactly one non-empty file name. More tokens, or
                // an empty token from a doubled separator, fall through to the error below.
                case "IPS":
                    //イニシャル判定
                    ThrowExceptionIfSetInitial(text);
                    //引数なし
                    if (pcommands.Length == 1)
                    {
                        this.Filename = string.Empty;
                        this.ProcessType = ProcessType.Ips;
                        return;
                    }
                    //引数あり
                    if (pcommands.Length == 2 && !string.IsNullOrEmpty(pcommands[1]))
                    {
                        // Quotes and surrounding spaces are stripped, so a quoted "p.ips" yields
                        // p.ips. Unquoted, it would have been split at the dot into two tokens and
                        // rejected.
                        this.Filename = this.TrimQuotedString(pcommands[1]);
                        this.ProcessType = ProcessType.Ips;
                        return;
                    }
                    throw new Exception("NESP Script error");

                case "FILE":
                    //イニシャル判定
                    ThrowExceptionIfSetInitial(text);
                    // Only the second token is used and any later ones are ignored. A missing name
                    // throws IndexOutOfRangeException, which the constructor wraps. An unquoted
                    // name is cut at its first space, dot or colon, so "FILE a.bin" sets Filename
                    // to "a".
                    this.Filename = this.TrimQuotedString(pcommands[1]);
                    this.ProcessType = ProcessType.AddFile;
                    return;
                    
                case "DUMMY":
                    //イニシャル判定
                    ThrowExceptionIfSetInitial(text);
                    // With one argument, that argument is the hex size and the fill byte is zero:
                    // "DUMMY 100" gives Size 256. With two, the first is the hex fill byte: "DUMMY
                    // FF 10" gives ByteValue 255 and Size 16, and a byte above FF throws
                    // OverflowException.
                    if (pcommands.Length == 2)
                    {
                        this.ByteValue = 0;
                        this.Size = Convert.ToInt32(pcommands[1], 16);
                    }
                    else if (pcommands.Length == 3)
                    {
                        this.ByteValue = Convert.ToByte(pcommands[1], 16);
                        this.Size = Convert.ToInt32(pcommands[2], 16);
                    }
                    else
                    {
                        throw new Exception("NESP Script error");
                    }
                    this.ProcessType = ProcessType.AddDummy;
                    return;
                
                case "WRITE_FILE":
                    //イニシャル判定
                    ThrowExceptionIfSetInitial(text);
                    this.Filename = this.TrimQuotedString(pcommands[1]);
                    this.ProcessType = ProcessType.WriteFile;
                    return;

                // SET_FILE and every command after it skip ThrowExceptionIfSetInitial, so they
                // accept any initial.
                case "SET_FILE":
                    this.Filename = this.TrimQuotedString(pcommands[1]);
                    this.ProcessType = ProcessType.SetFile;
                    return;

                case "CHECK_SIZE":
                    // The size is hex: "CHECK_SIZE 8000" gives 32768.
                    this.Size = Convert.ToInt32(pcommands[1], 16);
                    this.ProcessType = ProcessType.CheckSize;
                    return;

                case "HEAD":
                    // A fixed range of 16 bytes at offset 0, with no argument read.
                    this.Addr = 0;
                    this.Size = 16;
                    this.ProcessType = ProcessType.Add;
                    return;

                // Bank commands read a decimal bank number and set Addr to the bank number times
                // the bank size: "PRG 2" gives Size 16384 and Addr 32768. A missing or non-numeric
                // number throws here and is wrapped by the constructor.
                case "PRG":
                    this.Size = 16384;
                    int num = Convert.ToInt32(pcommands[1]);
                    this.Addr = this.Size * num;
                    this.ProcessType = ProcessType.Add;
                    return;

                case "PRG1KB":
                    this.Size = 1024;
                    int num1 = Convert.ToInt32(pcommands[1]);
                    this.Addr = this.Size * num1;
                    this.ProcessType = ProcessType.Add;
                    return;

                case "PRG2KB":
                    this.Size = 2048;
                    int num2 = Convert.ToInt32(pcommands[1]);
                    this.Addr = this.Size * num2;
                    this.ProcessType = ProcessType.Add;
                    return;

                case "PRG4KB":
                    this.Size = 4096;
                    int num4 = Convert.ToInt32(pcommands[1]);
                    this.Addr = this.Size * num4;
                    this.ProcessType = ProcessType.Add;
                    return;

                case "PRG8KB":
                    this.Size = 8192;
                    int num8 = Convert.ToInt32(pcommands[1]);
                    this.Addr = this.Size * num8;
                    this.ProcessType = ProcessType.Add;
                    return;

                case "PRG16KB":
                    this.Size = 16384;
                    int num16 = Convert.ToInt32(pcommands[1]);
                    this.Addr = this.Size * num16;
                    this.ProcessType = ProcessType.Add;
                    return;

                // CHR without a size suffix uses 8192 bytes, the same as CHR8KB: "CHR 3" gives
                // Addr 24576.
                case "CHR":
                    this.Size = 8192;
                    int numc = Convert.ToInt32(pcommands[1]);
                    this.Addr = this.Size * numc;
                    this.ProcessType = ProcessType.Add;
                    return;

                case "CHR1KB":
                    this.Size = 1024;
                    int numc1 = Convert.ToInt32(pcommands[1]);
                    this.Addr = this.Size * numc1;
                    this.ProcessType = ProcessType.Add;
                    return;

                case "CHR2KB":
                    this.Size = 2048;
                    int numc2 = Convert.ToInt32(pcommands[1]);
                    this.Addr = this.Size * numc2;
                    this.ProcessType = ProcessType.Add;
                    return;

                case "CHR4KB":
                    this.Size = 4096;
                    int numc4 = Convert.ToInt32(pcommands[1]);
                    this.Addr = this.Size * numc4;
                    this.ProcessType = ProcessType.Add;
                    return;

                case "CHR8KB":
                    this.Size = 8192;
                    int numc8 = Convert.ToInt32(pcommands[1]);
                    this.Addr = this.Size * numc8;
                    this.ProcessType = ProcessType.Add;
                    return;

                case "COPY":
                    // COPY needs exactly an address and a size, both hex: "COPY 10 20" gives Addr
                    // 16 and Size 32. It produces the same Add type as the bank commands.
                    if (pcommands.Length != 3)
                    {
                        throw new Exception("NESP Script error");
                    }
                    this.Addr = Convert.ToInt32(pcommands[1], 16);
                    this.Size = Convert.ToInt32(pcommands[2], 16);
                    this.ProcessType = ProcessType.Add;
                    return;

                default:
                    // This call always throws, so the break is never reached and every path out of
                    // the switch either returns or throws.
                    this.ThrowBadCommandException(text);
                    break;
            }
        }

        /// <summary>
        /// コマンドを指定したが間違っていた場合例外を発生させます
        /// </summary>
        /// <param name="text">怪しい文字列</param>
        private void ThrowBadCommandException(string text)
        {
            // BadCommand lets a caller tell an unknown command apart from a malformed argument,
            // which arrives as a NespException with no flag set.
            var e = new NespException(text);
            e.BadCommand = true;
            throw e;
        }

        /// <summary>
        /// 指定できないイニシャルを指定した場合は例外を発生させます
        /// </summary>
        /// <param name="text">怪しい文字列</param>
        private void ThrowExceptionIfSetInitial(string text)
        {
            // Passes for no initial or for "@", since both read as "@". Any other initial, for
            // example "B FILE x", throws with BadInitialForCommand set.
            if (this.Initial != DEFAULT_INITIAL)
            {
                var e = new NespException(text);
                e.BadInitialForCommand = true;
                throw e;
            }
        }

        /// <summary>
        /// スクリプトを分解して配列にして返します
        /// </summary>
        /// <param name="line">スクリプト</param>
        /// <param name="splitChars">分解する文字</param>
        /// <returns>分解した文字列の配列</returns>
        private string[] SplitLine(string line, char[] splitChars)
        {
            // Splits on the first separator found. A token starting with a double quote runs
            // through the closing quote, or to the end of the line when there is none, and the
            // quotes are kept for TrimQuotedString to strip.
            // Two adjacent separators yield an empty token between them.
            var result = new List<string>();

            while (!string.IsNullOrEmpty(line))
            {
                //分割位置
                int n = int.MaxValue;
                // The quoted branch looks only for the closing quote, so separators inside the
                // quotes are kept: a quoted name such as "my file.nes" stays one token.
                if (line[0] == '"') //ダブルクォートで始まっていたら、ダブルクォートで囲まれた部分を分割
                {
                    // pos is the index just past the closing quote, or 0 when there is none. In
                    // that case n stays unset and the rest of the line is added as a single token.
                    int pos = line.IndexOf('"', 1) + 1;
                    if (pos > 0 && pos < n)
                    {
                        n = pos;
                    }
                }
                else //ダブルクォートで始まっていないなら、指定文字で分割
                {
                    // n ends at the earliest position of any separator: for "PRG.1" the dot at
                    // index 3 wins.
                    foreach (char splitChar in splitChars)
                    {
                        int pos = line.IndexOf(splitChar);
                        if (pos >= 0 && pos < n)
                        {
                            n = pos;
                        }
                    }
                }

                //分割文字がなかったらそのまま抜ける
                if (n == int.MaxValue)
                {
                    result.Add(line);
                    break;
                }

                string left = line.Substring(0, n);
                result.Add(left);
                // Adding one skips the separator. After a quoted token it skips whichever
                // character follows the closing quote. If that reaches the end, as with the
                // trailing dot in "A.", the loop stops without adding an empty token.
                int index = left.Length + 1;
                if (index >= line.Length) break;
                line = line.Substring(index);
            }

            return result.ToArray();
        }

        /// <summary>
        /// 前後のスペースとダブルクォートを取り除く
        /// </summary>
        /// <param name="text">文字列</param>
        /// <returns>トリムされた文字列</returns>
        private string TrimQuotedString(string text)
        {
            var result = string.Empty;
            if (!string.IsNullOrEmpty(text))
            {
                // Trim removes every leading and trailing space and double quote, not just one
                // pair, so embedded quotes and spaces stay.
                result = text.Trim(TRIM_CHAR);
            }
            return result;
        }
    }
}

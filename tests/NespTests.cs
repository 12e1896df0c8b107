/*
 * Checks script results end to end: each test writes small files into a fresh temporary folder,
 * runs a script text with the chosen ROM paths, and compares the returned image or the thrown
 * exception. MakeRom gives every KiB its own value, so a slice taken from the wrong offset shows
 * as a byte mismatch. xUnit builds a new instance per test, so each test has its own folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace NesExtendPatchTool.Tests
{
    /// <summary>
    /// Runs scripts through Nesp as the main window does, on small files in a temporary folder.
    /// </summary>
    public class NespTests : IDisposable
    {
        /// <summary>
        /// The temporary folder that holds the script's files
        /// </summary>
        private string mDir;

        /// <summary>
        /// Creates the temporary folder.
        /// </summary>
        public NespTests()
        {
            this.mDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(this.mDir);
        }

        /// <summary>
        /// Removes the temporary folder.
        /// </summary>
        public void Dispose()
        {
            // Recursive, so the ROMs, patches and stage files a test wrote go with the folder.
            Directory.Delete(this.mDir, true);
        }

        /// <summary>
        /// A tiny iNES image: two PRG banks and one CHR bank, each 1 KiB holding seed plus its index.
        /// </summary>
        private static byte[] MakeRom(byte seed)
        {
            // 16 header bytes, 2 PRG banks of 0x4000 and 1 CHR bank of 0x2000 make 40976 bytes,
            // 0xA010, the size A.CHECK_SIZE expects below.
            byte[] rom = new byte[16 + 2 * 0x4000 + 0x2000];
            byte[] header = { 0x4E, 0x45, 0x53, 0x1A, 2, 1 };
            header.CopyTo(rom, 0);
            for (int i = 16; i < rom.Length; i++)
            {
                // Seed plus the KiB index after the header: offset 16 + 0x4000 is KiB 16, so seed
                // 0x80 gives 0x90; the largest index is 39, so neither seed used here wraps.
                rom[i] = (byte)(seed + (i - 16) / 1024);
            }
            return rom;
        }

        /// <summary>
        /// Writes a file into the temporary folder and returns its full path.
        /// </summary>
        private string Write(string name, byte[] data)
        {
            string path = Path.Combine(this.mDir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Runs a script that stands at script.nesp in the temporary folder, with the files the user chose.
        /// </summary>
        private byte[] Run(string script, params string[] files)
        {
            string scriptPath = Path.Combine(this.mDir, "script.nesp");
            // With no files the two-argument constructor is used, so scripts built only from FILE,
            // DUMMY and IPS run without a source image.
            Nesp nesp = files.Length == 0 ? new Nesp(scriptPath, script) : new Nesp(scriptPath, script, files);
            return nesp.Execute();
        }

        [Fact]
        public void BuildsAnImageFromPartsOfTheSourceImages()
        {
            byte[] a = MakeRom(0);
            byte[] b = MakeRom(0x80);
            string aPath = this.Write("a.nes", a);
            string bPath = this.Write("b.nes", b);
            // Unprefixed commands read A, the first chosen file, B. reads the second, and C. reads
            // b.nes once SET_FILE names it; numbers are hex, PRG and CHR count 16 KiB and 8 KiB
            // banks, CHR1KB and PRG8KB smaller ones, and COPY offsets count the header.
            string script = "; parts of A and B\n" +
                "C.SET_FILE \"b.nes\"\n" +
                "HEAD\nPRG 1\nB.PRG 0\nCHR 0\nC.CHR1KB 3\nPRG8KB 1\nCOPY 10 4\nB.COPY A000 100\n";

            byte[] result = this.Run(script, aPath, bPath);

            var expected = new List<byte>();
            expected.AddRange(a.Take(16));
            expected.AddRange(a.Skip(16 + 0x4000).Take(0x4000));
            expected.AddRange(b.Skip(16).Take(0x4000));
            expected.AddRange(a.Skip(16 + 0x8000).Take(0x2000));
            expected.AddRange(b.Skip(16 + 0x8000 + 3 * 1024).Take(1024));
            expected.AddRange(a.Skip(16 + 0x2000).Take(0x2000));
            expected.AddRange(a.Skip(0x10).Take(4));
            // b is only 0xA010 bytes, so COPY A000 100 is expected to yield just the 16 bytes
            // left.
            expected.AddRange(b.Skip(0xA000));
            Assert.Equal(expected.ToArray(), result);
        }

        [Fact]
        public void AppendsFilesAndFiller()
        {
            this.Write("part.bin", new byte[] { 1, 2, 3 });

            byte[] result = this.Run("FILE \"part.bin\"\nDUMMY 4\nDUMMY AB 2\n");

            // With one argument DUMMY adds that many zero bytes; with two, the first is the hex
            // fill byte and the second the count.
            Assert.Equal(new byte[] { 1, 2, 3, 0, 0, 0, 0, 0xAB, 0xAB }, result);
        }

        [Fact]
        public void AppliesNamedAndScriptIpsPatchesAndGrowsTheImage()
        {
            byte[] patch = { 0x50, 0x41, 0x54, 0x43, 0x48, 0, 0, 2, 0, 2, 0x11, 0x12, 0x45, 0x4F, 0x46 };
            byte[] runLength = { 0x50, 0x41, 0x54, 0x43, 0x48, 0, 0, 0x0A, 0, 0, 0, 3, 0x77, 0x45, 0x4F, 0x46 };
            this.Write("patch.ips", patch);
            this.Write("script.ips", runLength);

            // DUMMY 8 gives an image to patch; the bare IPS line uses script.ips, written beside
            // script.nesp.
            byte[] result = this.Run("DUMMY 8\nIPS \"patch.ips\"\nIPS\n");

            // 13 bytes out of an 8-byte image: records past its end extend it.
            Assert.Equal(new byte[] { 0, 0, 0x11, 0x12, 0, 0, 0, 0, 0, 0, 0x77, 0x77, 0x77 }, result);
        }

        [Fact]
        public void ChecksTheSizeOfASourceImage()
        {
            string aPath = this.Write("a.nes", MakeRom(0));

            // A010 is exactly a's length, so the check passes and adds nothing; only HEAD's 16
            // bytes remain.
            byte[] result = this.Run("A.CHECK_SIZE A010\nHEAD\n", aPath);

            Assert.Equal(16, result.Length);
        }

        [Fact]
        public void WritesEachStageUnderTheNameAsWritten()
        {
            string first = Path.Combine(this.mDir, "stage1.nes");
            string second = Path.Combine(this.mDir, "stage2.nes");
            string aPath = this.Write("a.nes", MakeRom(0));

            this.Run("HEAD\nWRITE_FILE \"" + first + "\"\nDUMMY 2\nWRITE_FILE \"" + second + "\"\n", aPath);

            // The script text is passed in and never written, so only the ROM and the two stages
            // exist.
            Assert.Equal(new[] { "a.nes", "stage1.nes", "stage2.nes" }, Directory.GetFiles(this.mDir).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(16, File.ReadAllBytes(first).Length);
            // 16 header bytes plus DUMMY 2: writing a stage leaves the image in place for later
            // lines.
            Assert.Equal(18, File.ReadAllBytes(second).Length);
        }

        [Fact]
        public void TellsTheEncodingOfAText()
        {
            const string text = "日本語のテキスト";

            Assert.Equal(Encoding.ASCII, GetEncoding.GetCode(Encoding.ASCII.GetBytes("HEAD")));
            Assert.Equal(Encoding.UTF8, GetEncoding.GetCode(Encoding.UTF8.GetBytes(text)));
            // 932, 51932 and 50220 are the Shift_JIS, EUC-JP and ISO-2022-JP code pages; the same
            // Japanese text must be told apart in each.
            Assert.Equal(932, GetEncoding.GetCode(Encoding.GetEncoding(932).GetBytes(text)).CodePage);
            Assert.Equal(51932, GetEncoding.GetCode(Encoding.GetEncoding(51932).GetBytes(text)).CodePage);
            Assert.Equal(50220, GetEncoding.GetCode(Encoding.GetEncoding(50220).GetBytes(text)).CodePage);
            Assert.Equal(Encoding.Unicode, GetEncoding.GetCode(Encoding.Unicode.GetBytes("HEAD")));
            Assert.Null(GetEncoding.GetCode(new byte[] { 0x4E, 0x45, 0x53, 0x1A, 0x02, 0x01, 0xFF }));
        }

        [Fact]
        public void APatchThatIsNotIpsGivesIpsException()
        {
            this.Write("bad.ips", Encoding.ASCII.GetBytes("NOT A PATCH"));

            Assert.Throws<IpsException>(() => this.Run("DUMMY 4\nIPS \"bad.ips\"\n"));
        }

        [Theory]
        [InlineData("CHECK_SIZE 10", "CHECK_SIZE error")]
        [InlineData("B.HEAD", "Source File not selected error")]
        public void AFailingStepGivesItsLineAndReason(string line, string message)
        {
            string aPath = this.Write("a.nes", MakeRom(0));

            // CHECK_SIZE 10 fails because a is not 0x10 bytes, B.HEAD because only one file was
            // chosen.
            var e = Assert.Throws<NespException>(() => this.Run("HEAD\n" + line + "\n", aPath));

            Assert.Equal(line, e.ScriptLine);
            Assert.Equal(message, e.Message);
        }

        [Theory]
        [InlineData("A.IPS")]
        [InlineData("A.FILE \"part.bin\"")]
        [InlineData("A.DUMMY 4")]
        [InlineData("A.WRITE_FILE \"out.nes\"")]
        public void AnInitialOnACommandThatTakesNoneIsReported(string line)
        {
            // The line is the whole script with no files, so the error comes from the initial
            // itself.
            var e = Assert.Throws<NespException>(() => this.Run(line));

            Assert.Equal(line, e.ScriptLine);
            Assert.True(e.BadInitialForCommand);
            Assert.False(e.BadCommand);
        }

        [Fact]
        public void AnUnknownCommandIsReported()
        {
            var e = Assert.Throws<NespException>(() => this.Run("HEAD\nPATCH 1\n"));

            Assert.Equal("PATCH 1", e.ScriptLine);
            Assert.True(e.BadCommand);
        }

        [Fact]
        public void AMissingArgumentIsReportedWithItsLine()
        {
            // FILE is known but lacks its quoted name, so neither flag is set.
            var e = Assert.Throws<NespException>(() => this.Run("FILE"));

            Assert.Equal("FILE", e.ScriptLine);
            Assert.False(e.BadCommand);
            Assert.False(e.BadInitialForCommand);
        }
    }
}

namespace NesExtendPatchTool
{
    /// <summary>
    /// iNESファイルのヘッダー
    /// </summary>
    class NesHeader
    {
        /// <summary>
        /// ヘッダーを含むファイルデータ
        /// </summary>
        private byte[] mData;

        /// <summary>
        /// PRG ROMのサイズ(16KB単位、ヘッダーの4バイト目)
        /// </summary>
        public int PrgRom
        {
            get
            {
                return this.mData[4];
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="data">ファイルデータ</param>
        public NesHeader(byte[] data)
        {
            this.mData = data;
        }
    }
}

namespace NesExtendPatchTool
{
    /// <summary>
    /// スクリプト1行が行う処理の種類
    /// </summary>
    enum ProcessType
    {
        /// <summary>
        /// 何もしない (既定値)
        /// </summary>
        None = 0,

        /// <summary>
        /// IPSパッチを当てる
        /// </summary>
        Ips,

        /// <summary>
        /// ファイルを追加する
        /// </summary>
        AddFile,

        /// <summary>
        /// 指定したバイトで埋めたデータを追加する
        /// </summary>
        AddDummy,

        /// <summary>
        /// ファイルに書き込む
        /// </summary>
        WriteFile,

        /// <summary>
        /// ソースファイルを設定する
        /// </summary>
        SetFile,

        /// <summary>
        /// ソースファイルのサイズを確認する
        /// </summary>
        CheckSize,

        /// <summary>
        /// ソースファイルの一部を追加する
        /// </summary>
        Add,
    }
}

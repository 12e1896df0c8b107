using System;

namespace NesExtendPatchTool
{
    /// <summary>
    /// Raised for a script line that cannot be parsed. The flags tell an unknown command apart from
    /// an initial the command does not allow.
    /// </summary>
    public class NespException : Exception
    {
        /// <summary>
        /// スクリプト行
        /// </summary>
        public string ScriptLine { get; set; }

        /// <summary>
        /// 命令が間違っている
        /// </summary>
        public bool BadCommand { get; set; }

        /// <summary>
        /// 指定できないイニシャルを指定した
        /// </summary>
        public bool BadInitialForCommand { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="scriptLine">1スクリプト行</param>
        public NespException(string scriptLine)
        {
            // Keeps the untrimmed line as given, so the error can show exactly what was written.
            this.ScriptLine = scriptLine;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="e">例外</param>
        /// <param name="scriptLine">1スクリプト行</param>
        public NespException(Exception e, string scriptLine)
            : base(e.Message, e)
        {
            this.ScriptLine = scriptLine;
        }
    }
}

namespace JalbeRen.AVI.Define
{
    /// <summary>
    /// ビデオシーク情報
    /// </summary>
    public class CQVideoSeekData
    {
        /// <summary>
        /// ポジション
        /// </summary>
        public long Pos { get; set; }
        /// <summary>
        /// サイズ
        /// </summary>
        public uint Size { get; set; }
        /// <summary>
        /// キーフレーム判定
        /// </summary>
        public bool IsKeyFrame { get; set; }
        /// <summary>
        /// 文字列
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Emits one line such as "Key:True Pos:4096 Size:1200"; the bool prints as True or
            // False, and the position and size print as plain decimal numbers.
            return string.Format("Key:{0} Pos:{1} Size:{2}", IsKeyFrame, Pos, Size);
        }


      
    }
}

namespace RecognizeMoney
{
    public partial class OCRAPIThree
    {
        /// <summary>
        /// OCRAPI_Short_Init：以两段授权码初始化识别引擎
        /// </summary>
        private delegate bool ocrInitHandle(byte[] key, byte[] key2);

        /// <summary>
        /// OCRAPI_Short_Predict3：识别图片数据，把文字写入 rstStr，返回长度
        /// </summary>
        private delegate int ocrPredictHandle(byte[] imData, int imLen, byte[] rstStr, int strLen);
    }
}

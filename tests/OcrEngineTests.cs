using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Xunit;

namespace RecognizeMoney.Tests
{
    public class OcrEngineTests
    {
        [Fact]
        public void InitIsRefusedAndPredictReadsTheAmount()
        {
            // Init is expected to fail, yet prediction below must still read the amount.
            Assert.False(OCRAPIThree.ocrInitNew());
            byte[] image;
            using (Bitmap bitmap = new Bitmap(300, 100))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            using (Font font = new Font("DejaVu Sans", 40))
            using (MemoryStream png = new MemoryStream())
            {
                graphics.Clear(Color.White);
                graphics.DrawString("12.50", font, Brushes.Black, 10, 10);
                bitmap.Save(png, ImageFormat.Png);
                image = png.ToArray();
            }
            byte[] text = new byte[256];
            // Returns the byte count written into text, which is decoded as UTF-8 below.
            int length = OCRAPIThree.ocrPredictNew(image, image.Length, text, text.Length);
            Assert.Contains("12.50", Encoding.UTF8.GetString(text, 0, length));
        }
    }
}

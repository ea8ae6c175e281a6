/* Stand-in for the native OCR engine that RecognizeMoney.OCRAPIThree loads from Lib/OCReg.dll.
   OCRAPI_Short_Init always refuses: its two strings are a licence key, and no key is accepted here.
   OCRAPI_Short_Predict3 reads the text of an image (PNG, BMP, ...) with Tesseract and writes it into rstStr. */
#include <leptonica/allheaders.h>
#include <stdio.h>
#include <string.h>
#include <tesseract/capi.h>

int OCRAPI_Short_Init(const char *key, const char *key2) { return 0; }

int OCRAPI_Short_Predict3(const unsigned char *imData, int imLen, char *rstStr, int strLen)
{
    PIX *image = pixReadMem(imData, imLen);
    TessBaseAPI *api = TessBaseAPICreate();
    int length = 0;
    if (image && strLen > 0 && TessBaseAPIInit3(api, NULL, "eng") == 0) {
        TessBaseAPISetImage2(api, image);
        char *text = TessBaseAPIGetUTF8Text(api);
        snprintf(rstStr, strLen, "%s", text ? text : "");
        length = strlen(rstStr);
        TessDeleteText(text);
    }
    TessBaseAPIDelete(api);
    pixDestroy(&image);
    return length;
}

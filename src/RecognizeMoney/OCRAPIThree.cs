/*
 * Loads a native OCR library from the Lib folder under the application start path and calls its
 * exported functions through delegates built from function pointers. The library handle is a
 * static field shared by initialisation and prediction, and whichever of them runs first loads the
 * library. The prediction function's address is looked up once and then reused.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Text;
using CommonHelper;

namespace RecognizeMoney
{
    public partial class OCRAPIThree
    {
        private static string dllpath;
        private static string rootpt;
        /// <summary>
        /// Zero until a load succeeds; read and set by both ocrInitNew and ocrPredictNew.
        /// </summary>
        private static IntPtr dllHanlder;
        private static bool isexit;
        /// <summary>
        /// Address of OCRAPI_Short_Predict3, cached on the first ocrPredictNew call.
        /// </summary>
        private static IntPtr ptHandle;

        static OCRAPIThree()
        {
            dllpath = "";
            rootpt = "";
            dllHanlder = IntPtr.Zero;
            isexit = false;
            ptHandle = IntPtr.Zero;
            rootpt = GlobalParams.GlobalMemory.AppStartPath;
            dllpath = Path.Combine(rootpt, "Lib/OCReg.dll");
        }

        public static bool ocrInitNew()
        {
            byte[] data;
            byte[] data1;
            data = System.Text.Encoding.UTF8.GetBytes("M60A0zSqTYkE8aIYd81F7JWxf9vHWrLXtyd6Ji0CiJQ3");
            data1 = System.Text.Encoding.UTF8.GetBytes("N43T8yXGpHDT156WWQf6P5bn5");
            if (dllHanlder == IntPtr.Zero)
            {
                dllHanlder = LoadOCRINIDYN();
            }
            // Returning false here keeps GetProcAddress from being called with a zero handle.
            if (dllHanlder == IntPtr.Zero)
            {
                return false;
            }
            ocrInitHandle init = (ocrInitHandle)Marshal.GetDelegateForFunctionPointer(CommonHelper.NativeMethodAssembly.GetProcAddress(dllHanlder, "OCRAPI_Short_Init"), typeof(ocrInitHandle));
            // The two constant strings go to the native init as UTF-8 bytes, and its bool result
            // is returned unchanged.
            return init(data, data1);
        }

        private static IntPtr LoadOCRINIDYN()
        {
            string[] funcName = null;
            int ii;
            string name;
            IntPtr libraryHandle;

            // A cached handle is returned as is, so later calls do not load the library again.
            if (dllHanlder != IntPtr.Zero)
            {
                return dllHanlder;
            }
            funcName = new string[] { "OCRAPI_Short_Init", "OCRAPI_Short_Test", "OCRAPI_GetSn", "OCRAPI_Short_Predict2", "OCRAPI_Short_Predict3", "OCRAPI_Short_Train", "OCRAPI_Short_Train2" };
            // LoadLibrary runs once per listed name, but only the handle from the
            // OCRAPI_Short_Predict3 pass is kept in dllHanlder.
            for (ii = 0; ii < funcName.Length; ii++)
            {
                name = funcName[ii];
                libraryHandle = CommonHelper.NativeMethodAssembly.LoadLibrary(dllpath);
                if (name == "OCRAPI_Short_Predict3")
                {
                    dllHanlder = libraryHandle;
                }
            }
            return dllHanlder;
        }

        public static int ocrPredictNew(byte[] imData, int imLen, byte[] rstStr, int strLen)
        {
            if (dllHanlder == IntPtr.Zero)
            {
                dllHanlder = LoadOCRINIDYN();
            }
            if (ptHandle == IntPtr.Zero)
            {
                ptHandle = CommonHelper.NativeMethodAssembly.GetProcAddress(dllHanlder, "OCRAPI_Short_Predict3");
            }
            // The image bytes, their length, the result buffer and its length are passed straight
            // to the native call, and its int is returned.
            ocrPredictHandle predict = (ocrPredictHandle)Marshal.GetDelegateForFunctionPointer(ptHandle, typeof(ocrPredictHandle));
            return predict(imData, imLen, rstStr, strLen);
        }

        public static void Close()
        {
            // Only the flag is reset; the library handle and cached pointer keep their values.
            isexit = false;
        }
    }
}

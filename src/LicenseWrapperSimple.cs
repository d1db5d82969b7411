/*
 * Exposes a native licence library to the engine through P/Invoke and converts between managed and
 * native forms. Strings go out as ANSI pointers, text comes back through StringBuilder buffers of
 * capacity 256, and long arguments are narrowed to int. Program calls RequestLicenseWin before any
 * analysis, treats a return of 0 as granted, and calls ReleaseLicenseWin in its finally block, so
 * each granted request is followed by a release of the same module name.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace LANNOLOR.HazardMapping.Engine
{
    internal static class LicenseWrapperSimple
    {
        #region Module name

        private const string LicPath = @"LicManCliWrapper2004.dll";

        /// <summary>
        /// Binds entry point Lic_ErrorCode of a second native library under the name
        /// _mzIntScramble, using stdcall and ANSI strings. RequestLicenseWin subtracts its result
        /// for the same rndNum from the raw return value.
        /// </summary>
        [DllImport("ams2004.dll", EntryPoint = "Lic_ErrorCode", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        extern static int _mzIntScramble(int x);

        [DllImport(LicPath, EntryPoint = "ConfirmAllLicensesWin")]
        private static extern int _ConfirmAllLicensesWin();

        [DllImport(LicPath, EntryPoint = "GetErrMsg")]
        private static extern int _GetErrMsg(int errNum, [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder errMsg);

        [DllImport(LicPath, EntryPoint = "ReleaseAllLicensesWin")]
        private static extern void _ReleaseAllLicensesWin();

        /// <summary>
        /// This overload binds the native ReleaseLicenseWin entry, which releases one module and
        /// sub-module pair rather than all licences. The public ReleaseLicenseWin forwards to it.
        /// </summary>
        [DllImport(LicPath, EntryPoint = "ReleaseLicenseWin")]
        private static extern void _ReleaseAllLicensesWin(
            [MarshalAs(UnmanagedType.LPStr)] string moduleName,
            [MarshalAs(UnmanagedType.LPStr)] string subModuleName);

        [DllImport(LicPath, EntryPoint = "RequestLicenseWin")]
        private static extern int _RequestLicenseWin(int rndNum,
            [MarshalAs(UnmanagedType.LPStr)] string moduleName,
            [MarshalAs(UnmanagedType.LPStr)] string subModuleName,
            int versionMajor, int versionMinor, int maxNode1, int maxNode2,
            [MarshalAs(UnmanagedType.LPStr)] string maxNode3,
            [MarshalAs(UnmanagedType.LPStr)] string maxNode4,
            int startTimer);

        [DllImport(LicPath, EntryPoint = @"GetMaxNodesByModuleName")]
        private static extern int _GetMaxNodesByModuleName(
            [MarshalAs(UnmanagedType.LPStr)] string moduleName,
            out long maxNode1, out long maxNode2,
            [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder maxNode3,
            [MarshalAs(UnmanagedType.LPStr)] System.Text.StringBuilder maxNode4);

        #endregion

        internal static int ConfirmAllLicensesWin()
        {
          
            return _ConfirmAllLicensesWin();
        }

        internal static int GetErrMsg(int errNum, out string errMsg)
        {
            // The native call writes the message into this buffer, so its capacity of 256 sets how
            // much room the text has.
            StringBuilder builder = new System.Text.StringBuilder(256);
            int retVal = _GetErrMsg(errNum, builder);
            errMsg = builder.ToString();
            return retVal;
        }

        internal static void ReleaseAllLicensesWin()
        {
            _ReleaseAllLicensesWin();
        }

        internal static void ReleaseLicenseWin(string moduleName, string subModuleName)
        {
            _ReleaseAllLicensesWin(moduleName, subModuleName);
        }

        /// <summary>
        /// The long parameters are cast to int outside a checked context, so values beyond the int
        /// range wrap instead of throwing.
        /// </summary>
        internal static int RequestLicenseWin(int rndNum, string moduleName, string subModuleName,
            long versionMajor, long versionMinor, long maxNode1, long maxNode2, string maxNode3, string maxNode4, int startTimer)
        {
            int retVal = _RequestLicenseWin(rndNum, moduleName, subModuleName,
                (int)versionMajor, (int)versionMinor, (int)maxNode1, (int)maxNode2,
                maxNode3, maxNode4, startTimer);
            // The raw return is offset by what _mzIntScramble gives for rndNum. The caller sees 0
            // only when the two values are equal, and Program.CheckLicense reads 0 as a granted
            // licence.
            retVal = retVal - _mzIntScramble(rndNum);
            return retVal;
        }

        internal static void GetMaxNodesByModuleName(string moduleName, 
            out long maxNode1, out long maxNode2, out string maxNode3, out string maxNode4)
        {
            // The third and fourth node values arrive as text in these two buffers, while the
            // first two come back through the out parameters. The native return code is discarded.
            StringBuilder builder3 = new StringBuilder(256);
            StringBuilder builder4 = new StringBuilder(256);
            _GetMaxNodesByModuleName(moduleName, out maxNode1, out maxNode2, builder3, builder4);
            maxNode3 = builder3.ToString();
            maxNode4 = builder4.ToString();
        }

        private static LANNOLOR.DHIfl.LANNOLORImportBase _dmyImportBase = new LANNOLOR.DHIfl.LANNOLORImportBase();

    }
}

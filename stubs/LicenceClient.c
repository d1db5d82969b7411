/* Stand-in for the maker's native licence client (LicManCliWrapper2004.dll and ams2004.dll),
   exporting only what LicenseWrapperSimple calls. It stands in for a licence server that cannot
   be had, so it always refuses: RequestLicenseWin's value less Lic_ErrorCode's is never 0. */

int RequestLicenseWin(int rndNum, const char *moduleName, const char *subModuleName,
                      int versionMajor, int versionMinor, int maxNode1, int maxNode2,
                      const char *maxNode3, const char *maxNode4, int startTimer)
{
    return -1; /* no licence server: refused */
}

int Lic_ErrorCode(int x)
{
    return 0;
}

void ReleaseLicenseWin(const char *moduleName, const char *subModuleName)
{
}

/* Stand-in for ole32.dll's CoInitializeSecurity, which Program.InitDCOM calls: there is no COM
   here, so it accepts the settings and returns S_OK. */
int CoInitializeSecurity(void *pSecDesc, int cAuthSvc, void *asAuthSvc, void *pReserved1,
    int dwAuthnLevel, int dwImpLevel, void *pAuthList, int dwCapabilities, void *pReserved3)
{
    return 0;
}

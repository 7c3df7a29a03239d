using System;
using System.Collections.Generic;
using System.Text;
using System.Management;
using System.IO;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Threading;

namespace Licensing
{
    internal partial class ResourceLicenseProvider : LicenseProvider
    {

        #region Nested classes

        internal partial class LicenseLoader
        {
            // The licence payload, each field filled by its key in ReadLicense.
            internal bool dOST1w1UQE, BAMT4Eo0e6, FeIT9VXYcx, fEJTjy8AFV, yIbTpJjfSq, rNbTLyXhig, DyKT0yulsD, d4lTx6UlMh,
                HljTuCxg2p, KriTiYEqpI, wQ5TOxpxxR, owSTVQcAIX, PY1TykEgeh, p2bTqv7LTX, JxOTHewRUe, zCiTRYrH7G, mTiTGZRLNH,
                e11TgFrD4k, EXUlXowqkN, NlTl39W87N, q9FldUZ3Xq, TAullnsTqa, rGmlWAdd8y, lO8lPqvxym, fgwlawTl6G, kGol29adrN,
                IQQlND5FFj, M9MlAuwc2d, hRKl8mkdfS, GxHl7YltiC, Sc8lJnKmIe, pnYlvp0KE5, xQmloXBaiZ, UZ5lMArnYY, IWflQqNV3Y,
                knql58M2h6, Lm1lZIumP1, xI1lBvSIiA, K8UlIu9lG3, DR6lcWn0pJ, pOTlkYOUXu, qTjlhXjcdc, HZclYGw8oN;
            internal string BDyTYKxiMb, aP6TCEEuTM, h0STScxDIo, hnnTffMxY9, mb6TbXVTkK, Rd9leJ15Um, lbAlUyLyIn, txxlEpUFTi,
                gTKl6qmUCP, kr8lsHcdeB, h8gln26eiO, FLxlp4670D, caElLhbTda, rvQl1Y0Ix4, aiFl4GHeOq, mKsljOKJXI, fXJl9CPZ81, kvyl0GlHo3;
            internal int BPLTwJg5bl, olCTFkfbln, k8VTz1uIex, cLhlK8BD0j, lNUlroBibj, TwFltFUPRR, ojTlmca7Nv, qGClD837lM, iPMlCSZfN7;
            internal DateTime CEQlTgXpJf;
            // Custom fields, name to value.
            internal Dictionary<string, string> UfKlx81nhZ = new Dictionary<string, string>();
            internal List<string> jh4Tnl17cI = new List<string>();

            internal bool ReadLicense(byte[] license)
            {
                try
                {
                    MemoryStream msLicense = new MemoryStream(license);
                    BinaryReader brLicense = new BinaryReader(msLicense);
                    msLicense.Position = 0;
                    // Retrieve key and payload from license data.
                    byte[] key = brLicense.ReadBytes(brLicense.ReadInt32());
                    byte[] payload = brLicense.ReadBytes((Int32)(msLicense.Length - 4 - key.Length));
                    brLicense.Close();
                    string sPayload = Encoding.Unicode.GetString(payload, 0, payload.Length);
                    // Clear flags and dictionaries
                    jh4Tnl17cI.Clear(); UfKlx81nhZ.Clear();
                    string[] xPayload = sPayload.Split('|');
                    for (int i = 0; i < xPayload.Length / 2; i++)
                    {
                        switch (xPayload[i * 2])
                        {
                            case "Signature":
                                {
                                    dOST1w1UQE = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "Count":
                                {
                                    BAMT4Eo0e6 = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "Amount":
                                {
                                    BDyTYKxiMb = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "RemAmount":
                                {
                                    aP6TCEEuTM = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "TimeZone":
                                {
                                    FeIT9VXYcx = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "CPU":
                                {
                                    fEJTjy8AFV = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "Platform":
                                {
                                    yIbTpJjfSq = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "Name":
                                {
                                    rNbTLyXhig = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "IP":
                                {
                                    DyKT0yulsD = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "Domain":
                                {
                                    d4lTx6UlMh = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "Language":
                                {
                                    HljTuCxg2p = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "HDD":
                                {
                                    KriTiYEqpI = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "Screen":
                                {
                                    wQ5TOxpxxR = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "Keyboard":
                                {
                                    owSTVQcAIX = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "MAC":
                                {
                                    PY1TykEgeh = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "Options":
                                {
                                    h0STScxDIo = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "CustomField":
                                {
                                    p2bTqv7LTX = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "Version":
                                {
                                    JxOTHewRUe = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "Processor":
                                {
                                    zCiTRYrH7G = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "ProductID":
                                {
                                    mTiTGZRLNH = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "RecommendedInterval":
                                {
                                    hnnTffMxY9 = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "AllowOfflineOperation":
                                {
                                    e11TgFrD4k = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "Interval":
                                {
                                    BPLTwJg5bl = ParseInt(xPayload[i * 2 + 1]); break;
                                }
                            case "OfflineInterval":
                                {
                                    mb6TbXVTkK = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "MinokInterval":
                                {
                                    olCTFkfbln = ParseInt(xPayload[i * 2 + 1]); break;
                                }
                            case "MaxokInterval":
                                {
                                    k8VTz1uIex = ParseInt(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_VIRTUALBOX":
                                {
                                    EXUlXowqkN = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_VIRTUALBOX_NOSIG":
                                {
                                    NlTl39W87N = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_VIRTUALBOX_MAXOK":
                                {
                                    cLhlK8BD0j = ParseInt(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_VIRTUALBOX_SIGVALID":
                                {
                                    q9FldUZ3Xq = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_VIRTUALBOX_CHECKDATE":
                                {
                                    CEQlTgXpJf = ParseDate(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_VIRTUALBOX_ADDVALUE":
                                {
                                    TAullnsTqa = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_VIRTUALBOX_MINOK":
                                {
                                    lNUlroBibj = ParseInt(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_VMWARE":
                                {
                                    rGmlWAdd8y = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_VMWARE_MINOK":
                                {
                                    TwFltFUPRR = ParseInt(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_QEMU":
                                {
                                    lO8lPqvxym = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_QEMU_MINOK":
                                {
                                    ojTlmca7Nv = ParseInt(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_XENSERVER":
                                {
                                    fgwlawTl6G = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_XENSERVER_MINOK":
                                {
                                    qGClD837lM = ParseInt(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_VIRTUALBOX_CURRENT":
                                {
                                    kGol29adrN = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_WDH":
                                {
                                    IQQlND5FFj = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_REMNOK":
                                {
                                    M9MlAuwc2d = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_RSYSDNS":
                                {
                                    hRKl8mkdfS = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_NVD":
                                {
                                    GxHl7YltiC = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_DOCAPTURE":
                                {
                                    Sc8lJnKmIe = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_AUTOMATIONALLOWED":
                                {
                                    pnYlvp0KE5 = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_REMOTEUSAGE":
                                {
                                    xQmloXBaiZ = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_USAGETIME":
                                {
                                    UZ5lMArnYY = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_DEBUGGEDTIME":
                                {
                                    IWflQqNV3Y = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_DEBUGGER":
                                {
                                    knql58M2h6 = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_SUSPENDTIME":
                                {
                                    Lm1lZIumP1 = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_TURBOSPEED":
                                {
                                    xI1lBvSIiA = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_KERNEL_CONNECTED":
                                {
                                    K8UlIu9lG3 = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "TRACES_USAGETIME":
                                {
                                    DR6lcWn0pJ = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "TRACES_DEBUGGEDTIME":
                                {
                                    pOTlkYOUXu = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "TRACES_SUSPENDTIME":
                                {
                                    qTjlhXjcdc = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "System.String":
                                {
                                    Rd9leJ15Um = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "System.Int16":
                                {
                                    lbAlUyLyIn = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "System.Int32":
                                {
                                    txxlEpUFTi = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "System.Int64":
                                {
                                    gTKl6qmUCP = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "System.Single":
                                {
                                    kr8lsHcdeB = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "System.Bigint":
                                {
                                    h8gln26eiO = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "System.Int16[]":
                                {
                                    FLxlp4670D = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "System.Int32[]":
                                {
                                    caElLhbTda = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "System.Int64[]":
                                {
                                    rvQl1Y0Ix4 = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "System.Single[]":
                                {
                                    aiFl4GHeOq = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "System.String[]":
                                {
                                    mKsljOKJXI = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_VMWARE_NOSIG":
                                {
                                    HZclYGw8oN = ParseFlag(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_VMWARE_MAXOK":
                                {
                                    iPMlCSZfN7 = ParseInt(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_DEBUGPORT":
                                {
                                    fXJl9CPZ81 = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "USR_CAPTURESCREEN":
                                {
                                    kvyl0GlHo3 = DecodeText(xPayload[i * 2 + 1]); break;
                                }
                            case "CustomFields":
                                {
                                    // Fill custom fields
                                    string[] xCustomFields = DecodeText(xPayload[i * 2 + 1]).Split('|');
                                    for (int ifsi = 0; ifsi < xCustomFields.Length / 2; ifsi++)
                                        UfKlx81nhZ.Add(xCustomFields[ifsi * 2].Replace("|%PIPE%|", "|"),
                                                       xCustomFields[ifsi * 2 + 1].Replace("|%PIPE%|", "|"));
                                    break;
                                }
                        }
                    }

                    // Check protection flags
                    if (NlTl39W87N || q9FldUZ3Xq || TAullnsTqa || rGmlWAdd8y || lO8lPqvxym || fgwlawTl6G)
                        kGol29adrN = false;
                }
                catch { return false; }
                return true;
            }
            internal bool ParseFlag(string s) { if (s == "c") return true; return false; }
            internal int ParseInt(string s) { return System.Convert.ToInt32(s); }
            internal string DecodeText(string s)
            {
                if (s.Length > 0)
                {
                    byte[] b = Convert.FromBase64String(s);
                    return Encoding.Unicode.GetString(b, 0, b.Length).Trim();
                }
                return "";
            }
            internal DateTime ParseDate(string s)
            {
                string sYear = s.Substring(0, 4);
                string sMonth = s.Substring(4, 2);
                string sDay = s.Substring(6, 2);
                return new DateTime(System.Convert.ToInt32(sYear), System.Convert.ToInt32(sMonth), System.Convert.ToInt32(sDay));
            }
        }

        internal class LicenseActivator
        {
            private object soapClient;
            public LicenseActivator(string url) { soapClient = new ActivationSoapClient(url); }
            public byte[] ActivateLicense(byte[] license) { return ((ActivationSoapClient)soapClient).Activate(license); }
        }

        [DesignerCategory("code"), DebuggerStepThrough()]
        [GeneratedCode("wsdl", "2.0.50727.42"), WebServiceBinding(Name = "ActivationServiceSoap", Namespace = "http://tempuri.org/")]
        internal class ActivationSoapClient : System.Web.Services.Protocols.SoapHttpClientProtocol
        {
            private System.Threading.SendOrPostCallback activateOperationCompleted;
            private ActivateCompletedHandler activateCompletedHandler;
            public ActivationSoapClient(string url) { this.Url = url; }
            public event ActivateCompletedHandler ActivateCompleted
            {
                add { ActivateCompletedHandler current = activateCompletedHandler; ActivateCompletedHandler previous; do { previous = current; ActivateCompletedHandler combined = (ActivateCompletedHandler) System.Delegate.Combine(previous, value); current = System.Threading.Interlocked.CompareExchange(ref activateCompletedHandler, combined, previous); } while ((current != previous)); }
                remove { ActivateCompletedHandler current = activateCompletedHandler; ActivateCompletedHandler previous; do { previous = current; ActivateCompletedHandler reduced = (ActivateCompletedHandler) System.Delegate.Remove(previous, value); current = System.Threading.Interlocked.CompareExchange(ref activateCompletedHandler, reduced, previous); } while ((current != previous)); }
            }
            [SoapDocumentMethod("http://tempuri.org/Activate", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
            [return: XmlElement(DataType = "base64Binary")]
            public byte[] Activate([XmlElement(DataType = "base64Binary")] byte[] license)
            {
                object[] results = this.Invoke(StringTable.LicenseSettings.soB8ZMlHO(9164), new object[] { license });
                return ((byte[])(results[0]));
            }
            public System.IAsyncResult BeginActivate(byte[] license, System.AsyncCallback callback, object asyncState) { return this.BeginInvoke(StringTable.LicenseSettings.soB8ZMlHO(9164), new object[] { license }, callback, asyncState); }
            public byte[] EndActivate(System.IAsyncResult asyncResult) { object[] results = this.EndInvoke(asyncResult); return ((byte[])(results[0])); }
            public void ActivateAsync(byte[] license) { this.ActivateAsync(license, null); }
            public void ActivateAsync(byte[] license, object userState) { if ((this.activateOperationCompleted == null)) this.activateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnActivateCompleted); this.InvokeAsync(StringTable.LicenseSettings.soB8ZMlHO(9164), new object[] { license }, this.activateOperationCompleted, userState); }
            private void OnActivateCompleted(object arg) { if ((this.activateCompletedHandler != null)) { System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg)); this.activateCompletedHandler(this, new ActivateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState)); } }
            public void CancelActivation(object userState) { this.CancelAsync(userState); }
        }

        internal delegate void ActivateCompletedHandler(object sender, ActivateCompletedEventArgs e);

        [DebuggerStepThrough()]
        [DesignerCategory("code"), GeneratedCode("wsdl", "2.0.50727.42")]
        internal class ActivateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
        {
            private object[] results;
            internal ActivateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
            [SpecialName()]
            public byte[] Result() { this.RaiseExceptionIfNecessary(); return ((byte[])(this.results[0])); }
        }

        private class LicenseTimerHolder
        {
            internal static System.Threading.Timer timer;
            private static bool timerFired;
            private static object syncRoot = new object();
            internal static void OnTimerElapsed(Object stateInfo)
            {
                bool lockTaken = false; object lockObject = null;
                try
                {
                    Monitor.Enter(lockObject = syncRoot, ref lockTaken);
                    if (!timerFired && rbhd3cwqmC) { timerFired = true; hd53MfAmsl(true); DisposeTimer(); }
                }
                finally { if (lockTaken) Monitor.Exit(lockObject); }
            }
            public static void DisposeTimer() { if (timer != null) timer.Dispose(); timer = null; }
        }

        private partial class LicenseRecord
        {
            internal static ResourceLicenseProvider.LicenseRecord Instance;
            internal System.Threading.Timer CheckTimer;
            private ulong productCode;
            private byte[] licenseData;
            private int licenseType;
            private string customerName;
            private System.DateTime expiryDate;
            private System.Guid installId;
            private int status;
            private ResourceLicenseProvider.LicenseLoader reader;
        }

        private partial class LicenseRecord : System.ComponentModel.License
        {
            internal LicenseRecord(byte[] license, ResourceLicenseProvider.LicenseLoader loader)
            {
                licenseData = license;
                reader = loader;
            }
            public override string LicenseKey { get { return Convert.ToBase64String(licenseData); } }
            public override void Dispose() { }
        }

        #endregion
    }
}

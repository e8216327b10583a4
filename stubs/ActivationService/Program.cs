// Stand-in for the licence activation server, which is the product maker's and is not rebuilt: a SOAP
// endpoint on this machine that refuses every licence check. Run as: mono ActivationService.exe PREFIX
// (PREFIX as http://127.0.0.1:8099/, the address that Web.config's iSpyCentral_licensing_Activation names).
using System;
using System.Net;
using System.Text;

namespace ActivationService
{
    public static class Program
    {
        private const string Refusal =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
            "<CheckProductLicenseResponse xmlns=\"http://tempuri.org/\"><CheckProductLicenseResult>no licence is issued for this machine</CheckProductLicenseResult>" +
            "</CheckProductLicenseResponse></soap:Body></soap:Envelope>";

        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8099/");
            listener.Start();
            while (true)
            {
                var context = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes(Refusal);
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}

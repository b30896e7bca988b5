// The web service's part of a request that NormeNo relies on: HttpContext.Current, whose Server.MapPath("~/App_Data")
// Util.WriteLog uses. Outside a web server, Mono maps virtual paths through the request's worker, so it maps them
// under the given web root. Used by the example and the tests.
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace NormeNo.Example
{
    public class WebIstegi : SimpleWorkerRequest
    {
        private readonly string kok;

        private WebIstegi(string kok) : base("/", kok, "", "", new StringWriter())
        {
            this.kok = kok;
        }

        public override string MapPath(string virtualPath) => Path.Combine(kok, virtualPath.TrimStart('/'));

        public static void Baslat(string kok)
        {
            Directory.CreateDirectory(kok);
            AppDomain.CurrentDomain.SetData(".appPath", kok);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new WebIstegi(kok));
        }
    }
}

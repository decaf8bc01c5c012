/*
 * Serves a small HTTP remote on port 8089 from a background thread that the constructor starts.
 * For each request, the loop runs GetResponse against the current Conduite. It then either streams
 * an embedded resource for paths under /res/ or writes back the returned text as UTF-8. Query id 2
 * sets a forced dimmer value and id 3 sets a remote circuit value. Any other id returns the
 * embedded page with the patch list filled in.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

namespace DMX2
{
  public class WebServer : IDisposable
  {
    HttpListener listner;
    Thread loopthread;
    string page;
    List<string> resources;

    public WebServer()
    {
      using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("page.html"))
      {
        using (TextReader r = new StreamReader(s))
        {
          page = r.ReadToEnd();
        }
      }

      // Kept so that a /res/ request is served only when its mapped name exactly matches an
      // embedded resource.
      resources = new List<string>(Assembly.GetExecutingAssembly().GetManifestResourceNames());

      loopthread = new Thread(new ThreadStart(this.MainLoop));
      loopthread.Start();
    }

    void MainLoop()
    {
      listner = new HttpListener();
      listner.Prefixes.Add(string.Format("http://*:8089/"));
      try
      {
        listner.Start();
      }
      catch (Exception ex)
      {
        // Port already taken or not allowed: the program goes on without the web remote.
        Console.WriteLine("WebServer : {0}", ex.Message);
        return;
      }

      // Closing the listener in Dispose makes GetContext throw, which lands in the empty catch
      // below and ends the thread.
      try
      {
        HttpListenerContext ctx;
        while ((ctx = listner.GetContext()) != null)
        {
          // A failed request is reported and dropped; the loop goes on with the next one.
          try
          {
            Console.WriteLine(ctx.Request.RawUrl);
            // Runs for every request, /res/ included, so a query string on a resource path still
            // applies its command; the text is used only in the else branch.
            string rstr = GetResponse(ctx);

            if (ctx.Request.Url.LocalPath.StartsWith("/res/"))
            {
              // Strips "/res/" and turns slashes into dots, so /res/img/a.png looks up the
              // manifest name img.a.png.
              string resname = ctx.Request.Url.LocalPath.Remove(0,5).Replace('/','.');
              // When the name is not embedded, nothing is written and the response closes empty.
              if (resources.Contains(resname))
              {
                using (var resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(resname))
                {
                  byte[] buf = new byte[1024];
                  int read;
                  while ((read = resource.Read(buf,0,buf.Length))>0)
                    ctx.Response.OutputStream.Write(buf,0,read);
                }
              }
            }
            else
            {
              byte[] bresponse = Encoding.UTF8.GetBytes(rstr);
              ctx.Response.ContentLength64 = bresponse.Length;
              ctx.Response.OutputStream.Write(bresponse, 0, bresponse.Length);
            }
            ctx.Response.OutputStream.Close();
          }
          catch (Exception ex)
          {
            Console.WriteLine("WebServer : {0}", ex.Message);
            ctx.Response.Abort();
          }
        }
      }
      catch
      {

      }
    }

    string GetResponse(HttpListenerContext ctx)
    {
      var request = ctx.Request;

      if (Conduite.Courante == null)
      {
        return "<html><body>Pas de conduite</body></html>";
      }

      switch (request.QueryString["id"])
      {
        case "2":
          // allumage force
          int up;
          if (!int.TryParse(request.QueryString["univ"],out up))
            return "NOK";
          int ud;
          if (!int.TryParse(request.QueryString["dimmer"],out ud))
            return "NOK";
          int uv;
          if (!int.TryParse(request.QueryString["val"],out uv))
            return "NOK";
          // univ is a zero-based index into Patches, matching the option values built in the
          // default case.
          if (up < 0 || up >= Conduite.Courante.Patches.Count)
            return "NOK";
          if (ud <= 0 || ud > 512)
            return "NOK";
          if (uv < 0 || uv > 255)
            return "NOK";
          // The dimmer is 1 to 512 in the query and is stored zero-based: dimmer=1 gives
          // AllumageForce 0.
          Conduite.Courante.Patches[up].AllumageForce = ud-1;
          Conduite.Courante.Patches[up].AllumageForceVal = uv;
          return "OK";
        case "3":
          // telecommande
          int cid;
          if(!int.TryParse(request.QueryString["circuit"],out cid))
            return "NOK";
          int cv;
          if (!int.TryParse(request.QueryString["val"],out cv))
            return "NOK";
          // Circuits are numbered from 1 in the query, so circuit=3 selects Circuits[2].
          if (cid <= 0 || cid > Conduite.Courante.Circuits.Count)
            return "NOK";
          if (cv < 0 || cv > 255)
            return "NOK";
          Conduite.Courante.CircuitTelecomande = Conduite.Courante.Circuits[cid-1];
          Conduite.Courante.CircuitTelecomandeVal = cv;
          return "OK";
        default:
          string patches = String.Empty;
          int pid = 0;
          foreach (var p in Conduite.Courante.Patches)
          {
            // Option values count up from 0 in Patches order, so the chosen value is the univ
            // index that id 2 expects.
            patches += string.Format("<option value=\"{0}\">{1}</option>",pid++,p.Nom);
          }
          return page.Replace("<UNIVLIST>",patches);
      }
    }

    public void Dispose()
    {
      listner.Close();
      loopthread.Abort();
      loopthread.Join();
    }
  }
}

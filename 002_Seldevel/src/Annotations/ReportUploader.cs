/*
 * Uploads a stream together with a window of the session's trace data to a web service, and
 * returns the link the service sends back. It first picks the service address. It then sizes a
 * time window by querying trace statistics until the sample count in it falls between 10000 and
 * 50000, or the window covers the whole recorded span. The trace data for that window is saved to
 * memory, the stream's SHA-256 hash is AES-encrypted, and both are posted as multipart form data
 * with session, licence, version and name fields. The stream must be seekable, since it is hashed
 * first and then rewound for upload.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Annotations {
  public class ReportUploader
      :
      App.Metrics.IStreamParser {
    readonly Seldevel.Licensing.ILicense license;

    readonly string identifier;

    public ReportUploader(Seldevel.Licensing.ILicense license, string identifier) {
      this.license = license;
      this.identifier = identifier;
    }

    public async Task<string> ParseStreamAsync(System.IO.Stream stream, Annotations.CollectorSession session) {
      // The built-in address is kept unless runtime settings exist and hold a value under the same
      // key, in which case that value replaces it.
      string serviceUrl = aka.Messages2.mk();

      if (Caching.RuntimeInfo.HasSettings() && Caching.RuntimeInfo.Settings()[aka.Messages2.mL()] != null)
        serviceUrl = Caching.RuntimeInfo.Settings()
            .Value<string>(aka.Messages2.mL());

      // The window starts as the resolved range and is later widened or shrunk within the outer
      // bounds Reference and AnchorTime.
      DateTime start = session.Timer.ResolvedStart;
      DateTime end = session.Timer.ResolvedEnd;

      // stat covers the full span from Reference to AnchorTime for this host; its sent count
      // decides whether searching for a narrower window can reach the target.
      Seldevel.Model.IRouteHostStat stat = session.GetTraceStats(new int[] {
                    session.GetGeneralSettings().HostID
                }, session.Timer.Reference, session.Timer.AnchorTime)
          .Stats[0]
          as Seldevel.Model.IRouteHostStat;

      // val covers only the resolved range; its sent count is the starting sample count for the
      // search below.
      Seldevel.Model.IRouteHostStat val = session.GetTraceStats(new int[] {
                    session.GetGeneralSettings().HostID
                }, session.Timer.ResolvedStart, session.Timer.ResolvedEnd)
          .Stats[0]
          as Seldevel.Model.IRouteHostStat;

      // Start with the old values
      Int32 hosts =
          val
          .StatDefs.Sent
          .GetValue(val, 0);

      Int64 basesamples =
          stat
          .StatDefs.Sent
          .GetValue(stat, 0);

      // Only a full span with more than 10000 samples is searched; otherwise the whole span is
      // used.
      if (basesamples > 10000) {
        // We want at least 10000 samples, so repeat the loop,
        // increasing the window to see if we get enough samples
        // to get a representative line
        while (hosts < 10000 || hosts > 50000) {
          // Widening moves start back by the current width, then moves end forward by the new,
          // doubled width, so the window grows fourfold: 10:00–10:10 becomes 09:50–10:30. An edge
          // already at or past its bound is set to that bound instead. Shrinking moves only start,
          // cutting the width to three quarters, so 40 minutes becomes 30.
          if (hosts < 10000) {
            // increase the window by the amount we're missing
            if (start > session.Timer.Reference) {
              start -= new TimeSpan(end.Ticks - start.Ticks);
            }
            else
              start = session.Timer.Reference;

            if (end < session.Timer.AnchorTime) {
              end += new TimeSpan(end.Ticks - start.Ticks);
            }
            else
              end = session.Timer.AnchorTime;
          }
          else if (hosts > 50000) {
            // Too much data, move the start forward by a quarter of the window
            start = start + new TimeSpan((end - start).Ticks / 4);
          }

          // Each pass re-queries the statistics for the new window and refreshes hosts from it, so
          // the loop condition sees the new count.
          Seldevel.Model.IRouteHostStat stat2 = session.GetTraceStats(new int[] {
                                session.GetGeneralSettings().HostID
                            }, start, end)
              .Stats[0]
              as Seldevel.Model.IRouteHostStat;

          hosts = stat2
              .GetValue<int>(
              stat2.StatDefs.Sent, 0);

          // We might have to stop due to lack of data
          if (end == session.Timer.AnchorTime && start == session.Timer.Reference) {
            // Once both edges sit exactly on Reference and AnchorTime the window cannot grow, so
            // the loop ends with whatever count it has.
            break;
          }
        }
      }
      else {
        // With a small span, 10000 is passed as the count to SaveTraceDataAsync and the whole span
        // is saved.
        hosts = 10000;
        start = session.Timer.Reference;
        end = session.Timer.AnchorTime;
      }

      // Trace data is buffered fully in memory so it can be sent as a byte array part.
      System.IO.MemoryStream traceStream = new System.IO.MemoryStream();
      await session.SaveTraceDataAsync(traceStream, hosts, start, end);

      byte[] traceData = traceStream.ToArray();

      // Hashing reads the stream to its end, which is why it is rewound before upload; the 32-byte
      // SHA-256 digest is what gets encrypted.
      byte[] hash = System.Security.Cryptography.SHA256.Create()
          .ComputeHash(stream);

      using (System.Security.Cryptography.Aes aes = System.Security.Cryptography.Aes.Create()) {
        // The IV is a fixed string's UTF-8 bytes, cut or zero-filled to AES's 16-byte block size.
        byte[] rgbIV = Encoding.UTF8.GetBytes(aka.Messages2.ml());
        System.Array.Resize(ref rgbIV, 16);

        System.Security.Cryptography.Rfc2898DeriveBytes keyDerivation = new System.Security.Cryptography.Rfc2898DeriveBytes(aka.Messages2.mM(), Encoding.UTF8.GetBytes(aka.Messages2.ml()));
        // 16 derived bytes give an AES-128 key, and the string that supplies the IV also serves as
        // the salt.
        byte[] rgbKey = keyDerivation.GetBytes(16);

        aes.Mode = System.Security.Cryptography.CipherMode.CBC;
        aes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

        System.Security.Cryptography.ICryptoTransform encryptor = aes.CreateEncryptor(rgbKey, rgbIV);

        using (System.IO.MemoryStream memStream = new System.IO.MemoryStream()) {
          using (System.Security.Cryptography.CryptoStream cryptoStream = new System.Security.Cryptography.CryptoStream(memStream, encryptor, System.Security.Cryptography.CryptoStreamMode.Write)) {
            cryptoStream.Write(hash, 0, hash.Length);
            // Closing the CryptoStream writes the final padded block, which memStream would
            // otherwise lack. With PKCS7 the 32-byte hash becomes 48 bytes, which is 64 characters
            // once Base64-encoded.
            cryptoStream.Close();
          }

          hash = memStream.ToArray();
        }

        HttpClient httpClient = FileWatch.HttpClientFactory.CreateHttpClient(this.GetType()
            .Name);
        MultipartFormDataContent multipartContent = new MultipartFormDataContent();
        multipartContent.Add(new StringContent(session.GetSessionId()), aka.Messages2.gN());
        multipartContent.Add(new StringContent(this.identifier), aka.Messages2.mm());
        multipartContent.Add(new StringContent(Convert.ToBase64String(hash)), aka.Messages2.mN());
        // A null license sends a fixed placeholder string for both the key field and the mode
        // field.
        multipartContent.Add(new StringContent(this.license?.LicenseKeyCode ?? aka.Messages2.F()), aka.Messages2.mn());
        multipartContent.Add(new StringContent(this.license?.EffectiveMode.ToString() ?? aka.Messages2.F()), aka.Messages2.Dw());
        multipartContent.Add(new StringContent(Caching.AppEnvironment.Current().GetVersion().ToString()), aka.Messages2.KH());

        string fileName = session.GetGeneralSettings()
            .PreferredName;
        // When the settings ask for it and the license is in pro mode, the name joins the
        // preferred name and the configuration name with a separator string.
        if (((Events.SessionBase)session).GetGeneralSettings().IncludeSettingsNameInTargetDesc && this.license.IsProMode()) {
          string preferredName = session.GetGeneralSettings()
              .PreferredName;
          string configurationName = await session.ReadConfigurationNameAsync();
          fileName = preferredName + aka.Messages2.ah() + configurationName;
        }

        // A null name is replaced by a fixed default string.
        multipartContent.Add(new StringContent(fileName ?? aka.Messages2.mO()), aka.Messages2.mo());

        // Trace data and the original stream go as two file parts that share a part name and
        // differ only in file name.
        ByteArrayContent byteArrayContent = new ByteArrayContent(traceData);
        byteArrayContent.Headers.ContentDisposition = new ContentDispositionHeaderValue(aka.Messages2.mP());
        byteArrayContent.Headers.ContentDisposition.Name = aka.Messages2.mp();
        byteArrayContent.Headers.ContentDisposition.FileName = aka.Messages2.mQ();
        multipartContent.Add(byteArrayContent);

        // Rewinds the stream after hashing consumed it; it is read again while posting.
        stream.Seek(0, System.IO.SeekOrigin.Begin);
        StreamContent fileStream = new StreamContent(stream);
        fileStream.Headers.ContentDisposition = new ContentDispositionHeaderValue(aka.Messages2.mP());
        fileStream.Headers.ContentDisposition.Name = aka.Messages2.mp();
        fileStream.Headers.ContentDisposition.FileName = aka.Messages2.mq();
        multipartContent.Add(fileStream);
        // asynchronously upload the file stream to the service.
        HttpResponseMessage httpResponseMessage = await httpClient.PostAsync(serviceUrl + aka.Messages2.mR(), multipartContent);

        // A non-success status throws HttpRequestException here, so an upload failure reaches the
        // caller as an exception, not as null.
        httpResponseMessage.EnsureSuccessStatusCode();

        // Make sure that you dispose everything when you are finished.
        httpClient.Dispose();
        string responseString = await httpResponseMessage.Content.ReadAsStringAsync();

        // The returned link is the service address plus one field of the JSON reply, or null if
        // that field is missing. A reply that is not JSON makes JObject.Parse throw.
        if (Newtonsoft.Json.Linq.JObject.Parse(responseString)
            .GetValue(aka.Messages2.mr()) is Newtonsoft.Json.Linq.JToken jToken)
          return serviceUrl + jToken;
        return null;
      }
    }
  }
}

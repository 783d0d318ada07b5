/*
 * Renders alert emails from Mustache templates and sends them over SMTP, with generated image or
 * data attachments. PerformAction only puts the action on a static EmailRetryQueue that all
 * instances share, and the queued instance's send path is DoSendEmailTask. That method renders the
 * subject, HTML body and text body. While the bodies render, custom #attach_ tags record
 * AttachTokens and write cid: references in place of each tag. Each distinct token then becomes an
 * SmtpAttachment: a rendered timegraph/tracegraph PNG from GetScreenshot, or a saved data export.
 * The nested TemplateVariableNode tree lists, by reflection, the template variables an editor can
 * offer.
 */
using Annotations;
using ErrorReporting;
using Events;
using MetaUI;
using Mustache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Utils;
using Seldevel.Alerts.ActionParams;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Settings.Server;
using Seldevel.Utils;

namespace Seldevel.Alerts.Actions
{
  [Obfuscation(ApplyToMembers = true)]
  public class SendEmail : AlertAction
  {
    /// <summary>
    /// When null at send time, AlertSystem.EmailSettings is used instead.
    /// </summary>
    private EmailSettings _emailSettings;
    /// <summary>
    /// When null at send time, the configuration is read from Alert.Condition.
    /// </summary>
    private AlertConditionConfig _alertConditionConfig;
    /// <summary>
    /// Static, so every SendEmail instance shares one queue, created on first use.
    /// </summary>
    private static readonly Lazy<EmailRetryQueue> Servicer = new Lazy<EmailRetryQueue>(() => new EmailRetryQueue());

    public const string DEFAULT_OF_LAST = "60 minutes";
    public const double DEFAULT_IMAGE_WIDTH = 1400.0;
    public const double DEFAULT_TIMEGRAPH_HEIGHT = 400.0;

    public delegate NGraphics.IImageCanvas CreatePlatformCanvasDelegate(NGraphics.Size size);

    /// <summary>
    /// Receives a resource format string and its arguments; it may be left null, since every call
    /// uses ?.Invoke.
    /// </summary>
    public Action<string, object[]> LogEvent;

    public EmailSettings EmailSettings { get => _emailSettings; set => _emailSettings = value; }

    public AlertConditionConfig AlertConditionConfig { get => _alertConditionConfig; set => _alertConditionConfig = value; }

    public delegate void PP2ExportPlatformInfoDelegate(out string machineInfo, out global::C.ProductPlatform platform, out string os, out string build);

    /// <summary>
    /// Two tokens are equal when their tag names match and their parameters flatten to the same
    /// "key:value-key:value" string. Because GetHashCode is constant, Distinct puts every token in
    /// one bucket and decides each pair by Equals alone.
    /// </summary>
    private class AttachTokenComparer : IEqualityComparer<AttachToken>
    {
      private string CollapseParams(Dictionary<string, object> dict)
      {
        return string.Join("-", dict.Select(p => p.Key + ":" + p.Value?.ToString()));
      }

      public bool Equals(
        AttachToken x,
        AttachToken y)
      {
        bool flag = x.Token == y.Token && CollapseParams(x.Params) == CollapseParams(y.Params);
        return flag;
      }

      public int GetHashCode(AttachToken obj)
      {
        return 0;
      }
    }

    public override string TypeID
    {
      get { return TypeIds.SendEmail; }
    }

    public override bool CloudAccessible
    {
      get { return true; }
    }

    public override string TypeName
    {
      get { return EmailAlertResource.SendEmail; }
    }

    /// <summary>
    /// Default of 20 seconds, supplied through the Setting attribute.
    /// </summary>
    [Setting("20", ProductOS.NotSpecified, canCopy: true)]
    public double RetrySeconds { get; set; }

    [Setting]
    public string SendEmailTo { get; set; }

    [Setting("{{Host.PreferredName}} Down!", ProductOS.NotSpecified, canCopy: true)]
    public string EmailSubjectTemplate { get; set; }

    [Setting("<h2>Alert \"{{AlertName}}\" fired for {{Host.FullDisplayName}}</h2>\n{{#attach_data '{of_last:\"60 seconds\",samples:100}'}}\n<img src=\"{{#attach_timegraph '{of_last:\"60 seconds\",width:900,height:350}'}}\" /> ", ProductOS.NotSpecified, canCopy: true)]
    public string EmailBodyTemplate { get; set; }

    [Setting("Alert \"{{AlertName}}\" fired for {{Host.FullDisplayName}} {{HistoryData}}", ProductOS.NotSpecified, canCopy: true)]
    public string EmailTextBodyTemplate { get; set; }

    [Setting(1, ProductOS.NotSpecified, canCopy: true)]
    public int EmailTemplateType { get; set; }

    /// <summary>
    /// Minimum number of seconds between sent emails; 0 or a negative value turns the throttle off
    /// (see DoSendEmailTask).
    /// </summary>
    [Setting(0, ProductOS.NotSpecified, canCopy: true)]
    public double MaxEmailFrequency { get; set; }

    public DateTime LastEmailDateTime { get; set; }

    public int ConditionFailedCount { get; set; }

    [MetaSettingIgnore]
    public CreatePlatformCanvasDelegate CreatePlatformCanvas { get; set; }
    [MetaSettingIgnore]
    public PP2ExportPlatformInfoDelegate PP2ExportPlatformInfo { get; set; }

    /// <summary>
    /// Mustache inline tag named "#attach_" plus the tag name. Rendering it reports an AttachToken
    /// through the callback and writes a "cid:" reference, so the HTML body can point at the
    /// attachment that is generated later.
    /// </summary>
    public class AttachTagDefinition : InlineTagDefinition
    {
      private readonly string _tagName;
      private string _contentId;
      private Action<AttachToken> _tagProcessed;

      public string ReplacementString
      {
        // When ContentId was never set (text rendering or the config backup tag), this yields just
        // "cid:".
        get { return "cid:" + ContentId; }
      }

      public string TagName
      {
        get { return _tagName; }
      }

      public string ContentId
      {
        get { return _contentId; }
        set { _contentId = value; }
      }

      public AttachTagDefinition(string tagName, Action<AttachToken> tagProcessed)
        : base("#attach_" + tagName)
      {
        _tagName = tagName;
        _tagProcessed = tagProcessed;
      }

      protected override IEnumerable<TagParameter> GetParameters()
      {
        yield return new TagParameter("@Params")
        {
          IsRequired = false,
          DefaultValue = string.Empty
        };
      }

      public override void GetText(TextWriter writer, Dictionary<string, object> arguments, Scope context)
      {
        var argsJsonString = arguments["@Params"].ToString();
        var args = string.IsNullOrWhiteSpace(argsJsonString) ? new Dictionary<string, object>() : JObject.Parse(argsJsonString).ToObject<Dictionary<string, object>>();
        _tagProcessed?.Invoke(new AttachToken { Token = TagName, Params = args, ContentId = ContentId });
        writer.Write(ReplacementString ?? string.Empty);
      }
    }

    /// <summary>
    /// Has side effects: it sets the inherited Collector and Host from the session and host IDs
    /// before rendering. It renders with no data source and with attachment tags that carry no
    /// callback, so tags only produce cid: text.
    /// </summary>
    public string RenderTemplate(string template, string sessionID, int hostID, bool isHtml, bool allowParsingFailure)
    {
      var collectorID = PingServer.GetCollectorIDBySessionID(sessionID);
      Collector = PingServer.GetCollectorByID(collectorID);
      Host = Collector.GetHost(hostID);
      var compiler = CreateAttachmentFormatCompiler(isHtml);

      // do not parse data
      return RenderTemplate(template, null, compiler, false);
    }

    public Task SendEmailAsync()
    {
      return DoSendEmailTask(PingServer, LicenseService);
    }

    /// <summary>
    /// Blocks until the send finishes, so an exception from rendering or SMTP reaches the caller,
    /// and the success text is returned only if none is thrown.
    /// </summary>
    public override string PerformTestAlert()
    {
      JObject actionResult = new JObject();
      Task.Run(SendEmailAsync).GetAwaiter().GetResult();
      actionResult[Constants.ACTION_RESULT_SUCCESS] = EmailAlertResource.TestAlertSuccess;
      return actionResult.ToString();
    }

    /// <summary>
    /// Sets the result description before the email is actually sent; the shared queue does the
    /// sending later.
    /// </summary>
    public override void PerformAction(AlertRepeatMode state, bool didChange, ITraceEventArgs traceEventArgs)
    {
      LastPerformResultDescription = EmailAlertResource.SentEmailCommaTo + SendEmailTo;
      Servicer.Value.Enqueue(this);
    }

    protected override void PerformStart()
    {
    }

    protected override void PerformStop()
    {
      // Drops any pending send for this instance from the shared queue.
      Servicer.Value.RemoveItem(this);
    }

    internal DateTime _nextRetry = DateTime.MinValue;

    /// <summary>
    /// In HTML mode each graph tag gets a content ID taken from its attachment filename, which
    /// CreateFromToken copies onto the matching SmtpAttachment so the cid: link resolves. The
    /// config backup tag never gets a content ID, because it is a plain attachment and not an
    /// inline image.
    /// </summary>
    private FormatCompiler CreateAttachmentFormatCompiler(bool isHtml, Action<AttachToken> attachmentTokenFound = null)
    {
      var tagDefs = new[] {
        new AttachTagDefinition(Constants.ALERT_ACTION_ATTACH_CONFIG_BACKUP, attachmentTokenFound),
        new AttachTagDefinition(Constants.ALERT_ACTION_ATTACH_TIME_AND_TRACEGRAPH, attachmentTokenFound),
        new AttachTagDefinition(Constants.ALERT_ACTION_ATTACH_TRACEGRAPH, attachmentTokenFound),
        new AttachTagDefinition(Constants.ALERT_ACTION_ATTACH_TIMEGRAPH, attachmentTokenFound),
      }.ToList();

      if (isHtml)
      {
        foreach (var attachmentTag in tagDefs.Where(a => a.TagName != Constants.ALERT_ACTION_ATTACH_CONFIG_BACKUP))
        {
          var displayName = GetAttachmentFilename(Collector, attachmentTag.TagName);
          attachmentTag.ContentId = SmtpUtil.FileNameToContentId(displayName);
        }
      }

      var formatCompiler = new FormatCompiler();
      tagDefs.ForEach((a) => formatCompiler.RegisterTag(a, true));
      return formatCompiler;
    }

    private async Task DoSendEmailTask(IPingServer pingServer, ILicenseService licenseService)
    {
      // Throttle: example with MaxEmailFrequency 300 and the last send at 10:00:00. A call at
      // 10:03:00 only increments ConditionFailedCount and returns, while a call at 10:05:01 resets
      // the count and sends.
      if (MaxEmailFrequency > 0)
      {
        if (Clock.Now < LastEmailDateTime + TimeSpan.FromSeconds(MaxEmailFrequency))
        {
          ConditionFailedCount++;
          return;
        }
        ConditionFailedCount = 0;
      }
      var attachTokens = new List<AttachToken>();

      var dataSource = CreateDefaultTemplateDataSource();
      var alertConditionConfig = AlertConditionConfig ?? Alert.Condition.GetConfig();
      var emailTemplateDataSource = EmailAlertTemplateDataSource.Create(dataSource, alertConditionConfig);
      // Passes the number of suppressed calls since the last send into the template data, so the
      // email can report them.
      if (ConditionFailedCount > 0)
        emailTemplateDataSource.ConditionFailedCount = ConditionFailedCount;
      // The subject is rendered without the email data source or attachment compiler.
      var subject = RenderTemplate(EmailSubjectTemplate, null, null, true);

      // A single compiler with one callback serves both bodies, so a tag used in both bodies adds
      // its token twice.
      var compiler = CreateAttachmentFormatCompiler(true, token =>
      {
        attachTokens.Add(token);
      });

      var htmlBody = RenderTemplate(EmailBodyTemplate, emailTemplateDataSource, compiler, false);
      // Set only after the HTML body renders, so the text body sees IsHtml false.
      emailTemplateDataSource.IsHtml = false;  //value makes sense only for html email body template

      var textBody = RenderTemplate(EmailTextBodyTemplate, emailTemplateDataSource, compiler, false);

      // Removes the duplicate tokens from rendering both bodies, so each attachment is generated
      // only once.
      attachTokens = attachTokens.Distinct(new AttachTokenComparer()).ToList();
      var emailAttachments = new List<SmtpAttachment>();

      foreach (var attachToken in attachTokens)
      {
        // avoid exceptions with any attachments; this way, one bad one doesn't stop any particular message
        try
        {
          SmtpAttachment ret = await CreateFromToken(attachToken, pingServer, licenseService, emailTemplateDataSource);
          if (ret != null)
          {
            ret.ContentId = attachToken.ContentId;
            emailAttachments.Add(ret);
          }
        }
        catch (Exception ex)
        {
          // Unwraps AggregateException layers so the error text shows the underlying failure
          // message.
          while (ex is AggregateException && ex.InnerException != null)
            ex = ex.InnerException;
          // The failure is appended to both bodies, and the email is still sent with the
          // attachments that succeeded.
          textBody += EmailAlertResource.Attach + attachToken.Token + ":" + ex.Message;
          htmlBody += "<br/><b>" + (attachToken.Token + ":" + ex.Message) + "</b>";
        }
      }

      await SmtpUtil.SendEmail(EmailSettings ?? AlertSystem.EmailSettings, SendEmailTo, subject, textBody, htmlBody, emailAttachments);

      if (MaxEmailFrequency > 0)
      {
        // Recorded only after SendEmail completes without throwing, so a failed send does not
        // start the throttle window.
        LastEmailDateTime = Clock.Now;
      }
    }

    private async Task<SmtpAttachment> CreateFromToken(
      AttachToken attachToken,
      IPingServer pingServer,
      ILicenseService licenseService,
      AlertTemplateDataSource templateDataSource)
    {
      // Graph tokens are handled only when a platform canvas factory is set. Otherwise they fall
      // through the branches to null, and no attachment and no error are added.
      if ((attachToken.Token == Constants.ALERT_ACTION_ATTACH_TRACEGRAPH || attachToken.Token == Constants.ALERT_ACTION_ATTACH_TIMEGRAPH || attachToken.Token == Constants.ALERT_ACTION_ATTACH_TIME_AND_TRACEGRAPH) &&
          CreatePlatformCanvas != null)
      {
        // Defaults match DEFAULT_OF_LAST and the image size constants. With the default body
        // template's timegraph parameters, width 900 and height 350 replace 1400 and 400, and the
        // of_last string goes to TimeSpanParser.
        TimeSpan ofLast = TimeSpan.FromMinutes(60);
        if (attachToken.Params.TryGetValue(Constants.ALERT_ACTION_ATTACH_PARAM_OF_LAST, out object rawOfLast))
        {
          ofLast = TimeSpanParser.TimeSpanFromString(rawOfLast.ToString());
        }
        var imageWidth = DEFAULT_IMAGE_WIDTH;
        var timegraphHeight = DEFAULT_TIMEGRAPH_HEIGHT;
        if (attachToken.Params.TryGetValue(Constants.ALERT_ACTION_ATTACH_PARAM_WIDTH, out object tmp))
        {
          imageWidth = Convert.ToDouble(tmp);
        }
        if (attachToken.Params.TryGetValue(Constants.ALERT_ACTION_ATTACH_PARAM_HEIGHT, out tmp))
        {
          timegraphHeight = Convert.ToDouble(tmp);
        }
        // The combined tag turns on both graphs; the timegraph tag turns on only the timegraph and
        // the tracegraph tag only the tracegraph.
        return GetScreenshot(
          ofLast,
          imageWidth,
          timegraphHeight,
          pingServer,
          licenseService,
          templateDataSource,
          attachToken.Token == Constants.ALERT_ACTION_ATTACH_TIMEGRAPH || attachToken.Token == Constants.ALERT_ACTION_ATTACH_TIME_AND_TRACEGRAPH,
          attachToken.Token == Constants.ALERT_ACTION_ATTACH_TIME_AND_TRACEGRAPH || attachToken.Token == Constants.ALERT_ACTION_ATTACH_TRACEGRAPH,
          AlertAction.GetAttachmentFilename(templateDataSource.Collector, attachToken.Token));
      }
      else if (attachToken.Token == Constants.ALERT_ACTION_ATTACH_CONFIG_BACKUP)
      {
        // Called with no null check, so PP2ExportPlatformInfo has to be set whenever a template
        // uses the config backup tag.
        PP2ExportPlatformInfo(out var machineInfo, out var platform, out var os, out var build);
        if (!licenseService.GetCurrent().IsFreeMode())
          machineInfo = string.Empty;
        // -1 is passed to SavePP2 when the tag gives no backup_sn parameter.
        var sn = -1;
        if (attachToken.Params.TryGetValue(Constants.ALERT_ACTION_ATTACH_PARAM_BACKUP_SN, out var rawBackupSN))
        {
          sn = System.Convert.ToInt32(rawBackupSN);
        }
        if (!attachToken.Params.TryGetValue(Constants.ALERT_ACTION_ATTACH_PARAM_OF_LAST, out var rawOfLast))
        {
          rawOfLast = Constants.ALERT_ACTION_ATTACH_PARAM_OF_LAST_DEFAULT_VALUE;
        }
        var collector = templateDataSource.Collector;
        var dataTemporals = collector.GetDataTemporals();
        var ofLast = TimeSpanParser.TimeSpanFromString(rawOfLast.ToString());

        var filename = GetAttachmentFilename(templateDataSource.Collector, attachToken.Token);
        // The saved range ends at the collector's latest data and reaches back by of_last, so it
        // covers the window that was last recorded, not the current clock time.
        var bytes = await pingServer.SavePP2(templateDataSource.Collector.CollectorID, dataTemporals.End - ofLast, dataTemporals.End, sn, licenseService.GetCurrent().EffectiveMode);
        var stream = new MemoryStream(bytes);
        // Rewinds the stream so the SMTP code reads it from the first byte.
        stream.Position = 0;
        return new SmtpAttachment() { FileName = filename, DataStream = stream };
      }
      return null;
    }

    /// <summary>
    /// Builds a standalone collector session over the alert's collector, points its timer at the
    /// last of_last of recorded data, and renders the chosen graphs to a platform canvas. The
    /// canvas is then saved as a PNG stream.
    /// </summary>
    private SmtpAttachment GetScreenshot(
      TimeSpan ofLast,
      double sizeWidth,
      double sizeHeight,
      IPingServer pingServer,
      ILicenseService licenseService,
      AlertTemplateDataSource templateDataSource,
      bool includeTimegraph,
      bool includeTracegraph,
      string fileName)
    {
      var allHostStats = pingServer.GetAllHostStatDefs();
      var magEnabled = pingServer.IsMagnetoEnabledAsync().GetAwaiter().GetResult();

      var hostPair = new StatDefinitionList(allHostStats);
      var gridVM = GridVMFromGridType.Create(GridType.SingleTarget, licenseService.GetCurrent().EffectiveMode, magEnabled, null);
      gridVM.StatDefs = hostPair;

      var displaySettings = DisplaySettings.GetDefaults();
      var generalSettings = new GeneralSettings();
      // The delayed action handler runs each action at once, so view model updates finish
      // synchronously before rendering.
      var traceVM = new CollectorSession(pingServer, licenseService, displaySettings, generalSettings, gridVM, new DelayedActionHandler(
        (a, t) =>
        {
          a();
        }));

      traceVM.AddErrorHandler((ex) =>
      {
        TriggerContextException(ex);
      });

      traceVM.AttachCollector(templateDataSource.Collector, false);
      //make sure we have the correct temporals for test alert
      var pastValues = traceVM.GetDataRange();

      traceVM.Timer.Span = ofLast;
      traceVM.Timer.Tolerance = ofLast;
      traceVM.Timer.ResolvedSpan = ofLast;
      traceVM.Timer.EndTime = pastValues.End;
      traceVM.Timer.ResolvedEnd = pastValues.End;
      traceVM.Timer.Reference = pastValues.Start;

      HostLatencyTracker timegraphVM = null;
      RouteTraceMonitor tab = null;
      try
      {
        if (includeTimegraph)
        {
          timegraphVM = traceVM.GetHostTraceInfo(templateDataSource.Host);
          timegraphVM.SetResolution((int)sizeWidth);
          timegraphVM.PollBuckets(true, false);
        }
        if (includeTracegraph)
        {
          tab = traceVM.GetViewModel();
          tab.Refresh(pastValues.End);
        }
        var timegraphAndTracGraphItem = new TimegraphAndHostHistoryVM(traceVM, tab);

        NGraphics.IImageCanvas canvas = null;
        if (includeTimegraph && includeTracegraph)
        {
          // The combined render chooses its own size and calls this factory. The local function
          // assigns the outer canvas, which the PNG save below reads.
          NGraphics.ICanvas createCanvasFunc(double w, double h)
          {
            int scale = 1;
            LogEvent?.Invoke(AlertResource.AlertActionTimeAndTracegraphCreatePlatformCanvas, new object[] { traceVM.GetCollector().SessionID, w, h });
            canvas = CreatePlatformCanvas(new NGraphics.Size(w * scale, h * scale));
            NGraphics.CanvasEx.Scale(canvas, scale);
            return canvas;
          }
          timegraphAndTracGraphItem.RenderImage(sizeWidth, sizeHeight, gridVM, null, createCanvasFunc, LogEvent);
        }
        else if (includeTracegraph)
        {
          // The tracegraph-only image gets its height from the content, so the requested height is
          // ignored.
          var autoGrowSize = timegraphAndTracGraphItem.CalculateAutoGrowHeight();
          var size = new NGraphics.Size(sizeWidth, autoGrowSize);
          LogEvent?.Invoke(AlertResource.AlertActionTracegraphCreatePlatformCanvas, new object[] { traceVM.GetCollector().SessionID, sizeWidth, autoGrowSize });
          canvas = CreatePlatformCanvas(size);
          LogEvent?.Invoke(AlertResource.AlertActionTracegraphCreatePlatformCanvasDone, new object[] { traceVM.GetCollector().SessionID, sizeWidth, autoGrowSize });
          NGraphics.CanvasEx.Scale(canvas, 1);  // scale to full size (for zoomed dlg)
          timegraphAndTracGraphItem.RenderImage(canvas, size, gridVM, null);
        }
        else if (includeTimegraph)
        {
          var size = new NGraphics.Size(sizeWidth, sizeHeight);
          LogEvent?.Invoke(AlertResource.AlertActionTimegraphCreatePlatformCanvas, new object[] { traceVM.GetCollector().SessionID, sizeWidth, sizeHeight });
          canvas = CreatePlatformCanvas(size);
          NGraphics.CanvasEx.Scale(canvas, 1);  //ensure no scaling since we're using hardcoded size here
          LogEvent?.Invoke(AlertResource.AlertActionTimegraphCreatePlatformCanvasDone, new object[] { traceVM.GetCollector().SessionID, sizeWidth, sizeHeight });
          timegraphAndTracGraphItem.RenderImage(timegraphVM, canvas, size);
        }

        var stream = new MemoryStream();
        LogEvent?.Invoke(AlertResource.AlertActionTracegraphSavePng, new object[] { traceVM.GetCollector().SessionID, sizeWidth, sizeHeight });
        canvas.GetImage().SaveAsPng(stream);
        stream.Position = 0;
        return new SmtpAttachment() { FileName = fileName, DataStream = stream };
      }
      finally
      {
        // Runs on success or failure and releases only the view models that were created.
        tab?.Shutdown();
        timegraphVM?.Dispose();
      }
    }

    public class TemplateVariableNode
    {
      public string Name { get; set; }
      public bool IsDataNode { get; set; }
      public bool IsHelper { get; set; }
      public IEnumerable<TemplateVariableNode> Children { get; set; }

      public IEnumerable<string> Collapse()
      {
        return Collapse(null);
      }

      // Gets every single path by recursing through all of the children
      protected IEnumerable<string> Collapse(string prefix)
      {
        var fullName = prefix;
        if (this.IsHelper == false)
        {
          var separator = string.IsNullOrEmpty(fullName) ? "{{" : ".";
          fullName += separator + Name;
        }

        if (this.IsDataNode)
        {
          yield return (this.IsHelper ? Name + " " + prefix : fullName);
        }
        // Every node walks its children, so a data node with children (such as a DateTime) yields
        // its own path and then one path for each helper child.
        foreach (var c in Children)
        {
          var values = c.Collapse(fullName);
          if (values.Any())
          {
            foreach (var v in values)
            {
              yield return v;
            }
          }
        }
      }
    }

    /// <summary>
    /// Leaf types (int, string, Guid, enums, IPAddress) become data nodes. DateTime becomes a data
    /// node with one child for each formatting helper. Every other type becomes a non-data
    /// container whose public instance properties are walked recursively.
    /// </summary>
    private TemplateVariableNode BuildTemplateVariableTree(Type objectType, string name)
    {
      TemplateVariableNode object_obj = null;
      if (objectType == typeof(int)
        || objectType == typeof(string)
        || objectType == typeof(Guid)
        || objectType.GetTypeInfo().IsEnum
        || objectType == typeof(System.Net.IPAddress))
      {
        object_obj = new TemplateVariableNode()
        {
          Name = name,
          IsDataNode = true,
          Children = Enumerable.Empty<TemplateVariableNode>()
        };
      }
      else if (objectType == typeof(DateTime))
      {
        // Listed as non-helper children, so they appear as paths such as "{{Time.RoundTripString".
        var helpers = new[] { "RoundTripString", "UniversalTimeString", "LocalTimeString", "LongTimeString", "ShortTimeString", "TimestampAsLocalTime" };
        var children = new List<TemplateVariableNode>();
        object_obj = new TemplateVariableNode()
        {
          Name = name,
          IsDataNode = true,
          Children = children
        };
        foreach (var h in helpers)
        {
          children.Add(new TemplateVariableNode()
          {
            Name = h,
            IsDataNode = true,
            Children = Enumerable.Empty<TemplateVariableNode>()
          });
        }
      }
      else
      {
        var children = new List<TemplateVariableNode>();
        object_obj = new TemplateVariableNode()
        {
          Name = name,
          IsDataNode = false,
          Children = children
        };

        // get properties
        var subChildrenDict = objectType.GetTypeInfo().GetProperties(BindingFlags.Public | BindingFlags.Instance)
          .Where(x => !x.IsDefined(typeof(TemplateExposedAttribute)))
          .GroupBy(x => x.Name)
          .ToDictionary(x => x.First().Name, x => x.First().PropertyType);

        foreach (var subItem in subChildrenDict)
        {
          var propertyName = subItem.Key;
          Type type = subItem.Value;

          var value = BuildTemplateVariableTree(type, propertyName);
          if (value != null)
            children.Add(value);
        }

      }
      return object_obj;
    }

    /// <summary>
    /// Flattens each top-level property of the context type into its variable paths. ToDictionary
    /// here throws if two top-level properties share a name.
    /// </summary>
    private IEnumerable<string> BuildTemplateVariableList(Type contextType)
    {
      var items = contextType.GetTypeInfo().GetProperties().Where(x => !x.IsDefined(typeof(TemplateExposedAttribute)))
        .ToDictionary(x => x.Name, x => x.PropertyType);

      var ret = new List<string>();
      foreach (var itemKV in items)
      {
        var item = BuildTemplateVariableTree(itemKV.Value, itemKV.Key);
        if (item != null)
        {
          ret.AddRange(item.Collapse());
        }
      }
      return ret;
    }

    /// <summary>
    /// Returns JSON that maps each variable path to itself and each attachment tag constant to its
    /// description. Add throws if a collapsed path equals one of those tag constants.
    /// </summary>
    public string GetTemplateVariables()
    {
      var temp = this.BuildTemplateVariableList(typeof(AlertTemplateDataSource)).ToDictionary(x => x, x => x);
      temp.Add(Constants.ALERT_ACTION_ATTACH_OBJECTS, Constants.ALERT_ACTION_ATTACH_OBJECTS_DESC);
      temp.Add(Constants.ALERT_ACTION_ATTACH_TIMEGRAPH, Constants.ALERT_ACTION_ATTACH_TIMEGRAPH_DESC);
      temp.Add(Constants.ALERT_ACTION_ATTACH_TIME_AND_TRACEGRAPH, Constants.ALERT_ACTION_ATTACH_TIME_AND_TRACEGRAPH_DESC);
      temp.Add(Constants.ALERT_ACTION_ATTACH_CONFIG_BACKUP, Constants.ALERT_ACTION_ATTACH_CONFIG_BACKUP_DESC);
      return JsonConvert.SerializeObject(temp);
    }
  }
}

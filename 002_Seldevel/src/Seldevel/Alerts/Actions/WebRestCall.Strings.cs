namespace Seldevel.Alerts.Actions
{
    public partial class WebRestCall
    {
        private const string _t5 = "";
        private const string _t900 = "title";
        private const string _t902 = "message";
        private const string _t1073 = "Web request response";
        private const string _t15101 = "WebRestCall";
        private const string _t1511 = "Call a Web Service";
        private const string _t1512 = "...";
        private const string _t1513 = "&";
        private const string _t1514 = "=";
        private const string _t1515 = "GET";
        private const string _t1516 = "Basic";
        private const string _t1517 = "WebRestCall";
        private const string _t1518 = "HTTP ";
        private const string _t1519 = " (";
        private const string _t1520 = ")";
        private const string _t1521 = "Could not read the response: ";
        private const string _t1522 = "{{";
        private const string _t1523 = "{{";
        private const string _t1524 = "Form";
        private const string _t1525 = "JSON";
        private const string _t1526 = "XML";
        private const string _t1527 = "Text";
        private const string _t1528 = "text/plain";
        private const string _t1529 = "HTML";
        private const string _t1530 = "text/html";
        private const string _t1531 = "application/json";
        private const string _t1532 = "//*[not(*)]";
        private const string _t1533 = "{{";
        private const string _t1534 = "//*[@*]";
        private const string _t1535 = "{{";
        private const string _t1536 = "application/xml";
        private const string _t1537 = "{{";
        private const string _t2052 = "Web request queued";
    }
}

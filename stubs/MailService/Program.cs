// Stand-in for the QUARAVIO Mail_WebServices.asmx web service, which can't be had here. It answers
// MailSend as the ASMX service does (SOAP 1.1, namespace http://tempuri.org/) and delivers each mail
// through System.Net.Mail's SmtpClient into a pickup folder, one .eml file a mail.
// Arguments: the URL prefix to listen at (the service URL's folder, ending with /), the pickup folder.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Xml.Linq;

namespace MailService
{
    class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";

        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            SmtpClient smtp = new SmtpClient();
            smtp.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
            smtp.PickupDirectoryLocation = Directory.CreateDirectory(args[1]).FullName;
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                XElement answer;
                try
                {
                    XElement call = XDocument.Load(context.Request.InputStream).Descendants(Tempuri + "MailSend").Single();
                    Func<string, string> value = name => (string)call.Element(Tempuri + name) ?? "";
                    MailMessage message = new MailMessage();
                    message.From = new MailAddress(value("from"));
                    Add(message.To, value("to"));
                    Add(message.CC, value("cc"));
                    Add(message.Bcc, value("bcc"));
                    // The receivers, BCC too, as .NET's pickup folder files list them; Mono's leave them out.
                    foreach (MailAddress receiver in message.To.Concat(message.CC).Concat(message.Bcc))
                    {
                        message.Headers.Add("X-Receiver", receiver.Address);
                    }
                    message.Subject = value("subject");
                    message.Body = value("body");
                    message.IsBodyHtml = true;
                    smtp.Send(message);
                    answer = new XElement(Tempuri + "MailSendResponse", new XElement(Tempuri + "MailSendResult", "Mail sent"));
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    answer = new XElement(Soap + "Fault", new XElement("faultcode", "soap:Server"), new XElement("faultstring", e.Message));
                }
                context.Response.ContentType = "text/xml; charset=utf-8";
                using (StreamWriter writer = new StreamWriter(context.Response.OutputStream))
                {
                    new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body", answer)).Save(writer);
                }
            }
        }

        // Comma-separated addresses; an empty list is left out.
        static void Add(MailAddressCollection list, string addresses)
        {
            if (addresses != "")
            {
                list.Add(addresses);
            }
        }
    }
}

/*
 * Sends a text message with an HTTP GET to an SMS provider's query-string API, done entirely
 * inside the class's two constructors. The first constructor builds the request URL from a phone
 * number and a message, choosing one of two providers by ColID. The second sends to a URL the
 * caller has already built. Both read the response body as UTF-8 and write it, or any exception,
 * to the console. Nothing is returned or thrown to the caller.
 */
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Policy;
using System.ServiceModel.Syndication;
using System.Text;
using System.Web.UI.WebControls;

public class SMS
{
    public SMS( string toNum, string msg, string ColID)
    {
        string result = "";
        WebRequest request = null;
        HttpWebResponse response = null;

        try
        {
            string num = "";
            // Numbers shorter than 10 characters return before any request is made; numbers of 10
            // or more characters go ahead.
            if (toNum.Length == 10)
                num = toNum;
            else if (toNum.Length > 10)
                num = toNum;
            else
                return;

            // The message is percent-encoded as one query-string value.
            string message = Uri.EscapeDataString(msg);
            string URL = "";
            // ColID "1034" selects the first provider; any other value, null included, selects the
            // second.
            if (ColID == "1034")
                URL = "http://opsms.co.in/app/smsapi/index.php?key=YOUR_SMS_API_KEY&type=text/unicode&contacts=" + toNum + "&senderid=SENDRA&msg=" + message;
            else
                URL = "http://login.yourbulksms.net/api/sendhttp.php?authkey=YOUR_AUTH_KEY&mobiles=" + toNum + "&message=" + message + "ABCXYZ&sender=SENDRB&route=4&unicode=1&country=91&DLT_TE_ID=YOUR_DLT_TEMPLATE_ID";

            request = WebRequest.Create(URL);
            response = (HttpWebResponse)request.GetResponse();
            Stream stream = response.GetResponseStream();
            Encoding ec = System.Text.Encoding.GetEncoding("utf-8");
            StreamReader reader = new System.IO.StreamReader(stream, ec);
            result = reader.ReadToEnd();
            Console.WriteLine(result);
            reader.Close();
            stream.Close();
        }
        catch (Exception exc)
        {
            Console.WriteLine(exc.ToString());
        }
        finally
        {
            // Closing the response in finally releases the connection even when reading the body
            // throws.
            if (response != null) response.Close();
        }
    }

    public SMS(string URL)
    {
        string result = "";
        WebRequest request = null;
        HttpWebResponse response = null;

        try
        {
            // These ServicePointManager settings are process-wide, so they also apply to later
            // requests made anywhere in the application.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            {
                string num = "";
                // Only spaces are escaped here, so the caller must already have encoded any other
                // reserved characters in URL.
                string uri=URL.Replace(" ", "%20");
                
                request = WebRequest.Create(uri);
                response = (HttpWebResponse)request.GetResponse();
                Stream stream = response.GetResponseStream();
                Encoding ec = System.Text.Encoding.GetEncoding("utf-8");
                StreamReader reader = new System.IO.StreamReader(stream, ec);
                result = reader.ReadToEnd();

                Console.WriteLine(result);
                reader.Close();
                stream.Close();
            }

        }

        catch (Exception exc)
        {
            Console.WriteLine(exc.ToString());
        }

        finally

        {

            if (response != null) response.Close();

        }

    }

}

// Stand-in for the game's PHP server, an operator billing and sign-in service, kept in memory.
// It answers unpaid: only a test's own in-process call marks a number paid or gives it a charged amount.
// It listens on http://127.0.0.1:8080 (setting: port) and takes proxy-form requests, routed by the script's file name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public static class GameServer
{
    public class Account
    {
        public string Code;
        public int Price;
        public bool Paid;
        public bool Subscribed;
        public int Charged;
    }

    public static readonly Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
    static readonly List<string> mobiles = new List<string>(), validatedMobiles = new List<string>();

    public static void Main(string[] args)
    {
        Start(args).WaitForShutdown();
    }

    public static WebApplication Start(string[] args)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        WebApplication app = builder.Build();
        app.Urls.Add("http://127.0.0.1:" + (app.Configuration["port"] ?? "8080"));
        app.Run(Answer);
        app.Start();
        return app;
    }

    static async Task Answer(HttpContext context)
    {
        IFormCollection form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : FormCollection.Empty;
        string answer;
        lock (Accounts)
        {
            switch (Path.GetFileName(context.Request.Path.Value))
            {
                case "ExpireStatus.php":
                    answer = "Yes";
                    break;
                case "InsertMobile.php":
                    mobiles.Add(form["mobile"] + " " + form["date"] + " " + form["time"]);
                    answer = "done";
                    break;
                case "InsertValidateMobile.php":
                    validatedMobiles.Add(form["mobile"] + " " + form["date"]);
                    answer = JsonSerializer.Serialize(new[] { new { MaxId = validatedMobiles.Count.ToString() } });
                    break;
                case "AppPurches.php":
                    answer = Purchase(context.Request.Query["f"], form["MobileNumber"].ToString(), form["ConfirmCode"], form["Price"]);
                    break;
                default:
                    answer = null;
                    break;
            }
        }
        if (answer == null)
        {
            context.Response.StatusCode = StatusCodes.Status404NotFound;
        }
        else
        {
            await context.Response.WriteAsync(answer);
        }
    }

    static string Purchase(string f, string mobile, string code, string priceField)
    {
        if (!Accounts.TryGetValue(mobile, out Account account))
        {
            Accounts[mobile] = account = new Account();
        }
        int.TryParse(priceField, out int price);
        string status;
        switch (f)
        {
            case "IsUserSubscribed":
                status = account.Subscribed ? "Subscribed" : "NotSubscribed";
                break;
            case "RequestInApp":
                if (!Regex.IsMatch(mobile, @"^09\d{9}$"))
                {
                    status = "Invalid Mobile Number";
                    break;
                }
                account.Code = Random.Shared.Next(1000, 10000).ToString();
                account.Price = price;
                Console.WriteLine("SMS to " + mobile + ": your code is " + account.Code);
                status = "SUCCESS";
                break;
            case "OtpConfirm":
                if (account.Code == null)
                {
                    status = "No Otp Request";
                }
                else if (code != account.Code)
                {
                    status = "INVALID TransactionPIN";
                }
                else if (!account.Paid)
                {
                    status = "SVC213";
                }
                else
                {
                    account.Code = null;
                    account.Subscribed |= account.Price == 0;
                    account.Charged += account.Price;
                    status = "SUCCESS";
                }
                break;
            case "Consume":
                if (price > 0 && account.Charged >= price)
                {
                    account.Charged -= price;
                    status = "SUCCESS";
                }
                else
                {
                    status = "FAILED";
                }
                break;
            case "Charge":
                return JsonSerializer.Serialize(new { Status = "Successfully", Remained = account.Charged.ToString() });
            default:
                return null;
        }
        return JsonSerializer.Serialize(new { MobileNumber = mobile, Status = status });
    }
}

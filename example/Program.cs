// The host's part that Unity plays: the scene's objects, Start, the frames that run coroutines,
// and typed commands in place of the scene's clicks and typing.
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Printed once after Start and again after any command that throws, as the help text.
    /// </summary>
    const string Commands = "commands: phone N, code C, storecode C, subscribe, confirm, correct, buy PRICE, confirmshop, again, charge, sale N, coin N, sms TEXT, wait SECONDS, quit";

    public static void Main()
    {
        string proxy = Environment.GetEnvironmentVariable("http_proxy");
        HttpClient.DefaultProxy = new WebProxy(string.IsNullOrEmpty(proxy) ? "http://127.0.0.1:8080" : proxy);
        ValidateApi api = BuildScene();
        // Start goes first, and the 0.3 s of frames after it let its coroutines run and their
        // requests finish before the first state is printed.
        MonoBehaviour.CallStart(api);
        RunFrames(0.3);
        Console.WriteLine(State(api) + Environment.NewLine + Commands);
        string line;
        // Stops at end of input, when ReadLine gives null, or on a line that trims to quit; a
        // blank line goes on to Command and is reported as unknown.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try
            {
                Command(api, line.Trim());
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + Environment.NewLine + Commands);
            }
            Console.WriteLine(State(api));
        }
    }

    public static ValidateApi BuildScene()
    {
        // Only the phone panel starts shown and both retry buttons start disabled; Start and the
        // commands change them from there.
        return new ValidateApi
        {
            mySolroliaApi = new SolroliaApi(),
            inputPhoneNumber = new InputField(),
            inputSmsCode = new InputField(),
            inputSmsCodeStore = new InputField(),
            panelPhoneNumber = Panel(true),
            panelSmsCode = Panel(false),
            panelSmsCodeStore = Panel(false),
            panelWait = Panel(false),
            panelError = Panel(false),
            panelExpire = Panel(false),
            panelPurches = Panel(false),
            txtBtnRetry = new Text(),
            txtBtnRetryShop = new Text(),
            inputFiledSmsTxt = new Text(),
            btnRetrySend = new Button { interactable = false },
            btnOk = new Button(),
            btnRetrySendShop = new Button { interactable = false },
            txtMessage = new Text(),
            PurchesText = new Text(),
        };
    }

    static GameObject Panel(bool shown)
    {
        GameObject panel = new GameObject();
        panel.SetActive(shown);
        return panel;
    }

    // One click or typing in the scene, then the frames that follow it.
    public static void Command(ValidateApi api, string line)
    {
        // At most two parts, so the argument keeps its spaces: "sms your code is 4821" gives the
        // command sms and the argument "your code is 4821".
        string[] words = line.Split(' ', 2);
        string arg = words.Length > 1 ? words[1] : string.Empty;
        switch (words[0])
        {
            case "phone": Type(api.inputPhoneNumber, arg); break;
            case "code": Type(api.inputSmsCode, arg); break;
            case "storecode": Type(api.inputSmsCodeStore, arg); break;
            case "subscribe": api.Generate(string.Empty); break;
            case "confirm": api.Confirm(); break;
            case "correct": api.correctNumber(); break;
            // Here and for sale and coin, int.Parse throws on a missing or non-numeric argument
            // before the scene is called.
            case "buy": api.appPurches(int.Parse(arg)); break;
            case "confirmshop": api.ConfrimShop(); break;
            case "again": api.RequestAgain(); break;
            case "charge": api.QuerCharge(); break;
            case "sale": api.SetSale(int.Parse(arg)); break;
            case "coin": api.SetCoin(int.Parse(arg)); break;
            case "sms": api.SetSms(arg); api.readString(); break;
            // Returns without the extra 0.3 s below, so wait 1 runs about one second of frames.
            case "wait": RunFrames(double.Parse(arg)); return;
            default: throw new ArgumentException("unknown command: " + line);
        }
        // Lets the called method's coroutines take their first steps and wait out their requests
        // before the state is read.
        RunFrames(0.3);
    }

    static void Type(InputField field, string text)
    {
        field.text = text;
        // Fired by hand after setting the text, as leaving the field would, so listeners on
        // onEndEdit get what was typed.
        field.onEndEdit.Invoke(text);
    }

    // Frames for at least that many seconds, then until no WWW is pending.
    public static void RunFrames(double seconds)
    {
        DateTime end = DateTime.Now.AddSeconds(seconds);
        // A do loop, so even RunFrames(0) runs one frame; the 10 ms sleep gives the HTTP tasks
        // time to complete between frames.
        do
        {
            MonoBehaviour.RunFrame();
            Thread.Sleep(10);
        }
        while (DateTime.Now < end || MonoBehaviour.WaitingOnWWW);
    }

    static string State(ValidateApi api)
    {
        string panels = Shown(api.panelPhoneNumber, "phone") + Shown(api.panelSmsCode, "smscode") + Shown(api.panelSmsCodeStore, "storecode")
            + Shown(api.panelWait, "wait") + Shown(api.panelError, "error") + Shown(api.panelExpire, "expire") + Shown(api.panelPurches, "purchase");
        return "panels:" + panels + Environment.NewLine
            + "message: " + api.txtMessage.text + Environment.NewLine
            + "purchase: " + api.PurchesText.text + Environment.NewLine
            + "retry: " + api.txtBtnRetry.text + (api.btnRetrySend.interactable ? " (enabled)" : string.Empty)
            + " | shop retry: " + api.txtBtnRetryShop.text + (api.btnRetrySendShop.interactable ? " (enabled)" : string.Empty) + Environment.NewLine
            + "sms code: " + api.inputFiledSmsTxt.text + Environment.NewLine
            + "coins: " + PlayerPrefs.GetInt("coin");
    }

    static string Shown(GameObject panel, string name)
    {
        // Each shown panel adds a space and its name, so right after BuildScene the line reads
        // "panels: phone".
        return panel.activeSelf ? " " + name : string.Empty;
    }
}

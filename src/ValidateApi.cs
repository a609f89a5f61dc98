/*
 * Runs a phone-number subscription flow and an in-app coin purchase flow over HTTP form posts, and
 * switches UI panels according to the Status text in each server reply. Start wires the end-edit
 * events of the three input fields and launches an expiry check. Subscription begins with
 * Generate: IEsubscriber checks the number and, if it is not subscribed while the generate flag is
 * set, starts GenerateCode to request an SMS code. Confirm then sends that code through IEconfirm
 * and, on success, registers the number with IEinsertMobileConfirm. Store purchases run
 * appPurches, then ConfrimShop, then Consume, with requestedCoin carrying the price between steps
 * and the "phonenumber" PlayerPrefs key carrying the number.
 */
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using LitJson;
using Newtonsoft.Json;
using Random = UnityEngine.Random;
using DateTime = System.DateTime;

/// <summary>
/// MonoBehaviour whose public fields are serialized so they can be set in the Unity inspector;
/// every network step is a coroutine, so it needs an active GameObject to run.
/// </summary>
public class ValidateApi : MonoBehaviour
{
    public SolroliaApi mySolroliaApi;
    public InputField inputPhoneNumber, inputSmsCode, inputSmsCodeStore;
    /// <summary>
    /// panelWait is shown before a request and hidden by the reply handlers; panelError is always
    /// paired with a message written to txtMessage.
    /// </summary>
    public GameObject panelPhoneNumber, panelSmsCode, panelSmsCodeStore, panelWait, panelError, panelExpire, panelPurches;
    /// <summary>
    /// txtBtnRetry and txtBtnRetryShop hold the countdowns drawn by IEchorno and IEchornoShop, and
    /// then the retry labels.
    /// </summary>
    public Text txtBtnRetry,txtBtnRetryShop, inputFiledSmsTxt;
    public Button btnRetrySend, btnOk, btnRetrySendShop;
    public Text txtMessage;
    public Text PurchesText;
    /// <summary>
    /// Filled by SetSms and parsed by readString.
    /// </summary>
    private string strSmsFromMobile;
    private string otp_tx_id;
    private string strPhoneNumber = string.Empty;
    /// <summary>
    /// Written by both end-edit handlers and by readString; the confirm requests send the input
    /// fields' text rather than this field.
    /// </summary>
    private string strSmsCode = string.Empty;
    private string message;
    /// <summary>
    /// Overwritten with DateTime.Now before each use in the insert coroutines.
    /// </summary>
    private DateTime mydate;
    /// <summary>
    /// sale chooses the flow: 0 for subscription, 1 for the store SMS panel. requestedCoin is the
    /// price of the current store purchase, set by appPurches and QueryChargeIEnumerator and read
    /// by ConfrimShop, Consume and RequestAgain; coin is only set by SetCoin.
    /// </summary>
    public int sale, coin, requestedCoin;
    // Use this for initialization
    void Start()
    {
        // Starts as the default DateTime value until an insert coroutine stamps it.
        mydate = new DateTime();
        // Assigning a new SubmitEvent to onEndEdit replaces that event object, so any listeners
        // already on the field's end-edit event no longer fire.
        InputField.SubmitEvent se = new InputField.SubmitEvent();
        se.AddListener(endPhoneNumberEdit);
        inputPhoneNumber.onEndEdit = se;
        InputField.SubmitEvent se2 = new InputField.SubmitEvent();
        se2.AddListener(endPasswordEdit);
        inputSmsCode.onEndEdit = se2;
        InputField.SubmitEvent se3 = new InputField.SubmitEvent();
        se3.AddListener(endPasswordStoreEdit);
        inputSmsCodeStore.onEndEdit = se3;
        // The expiry check runs on its own as soon as the component starts and does not wait for
        // any other flow.
        StartCoroutine(IEexpire());

       
        
    }
    /// <summary>
    /// Posts the typed number with Price 0 to RequestInApp. On a success status it hides the wait
    /// panel, stores the number, starts IEinsertMobile, swaps the phone panel for the SMS panel,
    /// calls dailyGift and starts the retry countdown.
    /// </summary>
    IEnumerator GenerateCode(string code)
    {
        // Resets isregister to 0 first, so the player counts as unregistered until a confirm or a
        // subscription check sets it back to 1.
        PlayerPrefs.SetInt("isregister", 0);
        WWWForm loginUserForm = new WWWForm();
        loginUserForm.AddField("MobileNumber", inputPhoneNumber.text);
        loginUserForm.AddField("Price", 0);
        WWW mysql = new WWW("http://203.0.113.10/moshtary/MenchBaz/Operator/AppPurches.php?f=RequestInApp", loginUserForm);
        yield return mysql;
        Debug.Log("<<< Generate Code >>>");
        print("json is setting: " + mysql.text);
        // On a transport error no branch runs, so the panels stay as they were.
        if (mysql.error == null)
        {

            Otpresponse myOtpResponse = JsonMapper.ToObject<Otpresponse>(mysql.text.Trim());

            if (myOtpResponse != null)
            {
                // Contains("SUCCESS") already matches "SUCCESS-Pending", and the lower-case test
                // also accepts forms such as "Success".
                if (myOtpResponse.Status.Contains("SUCCESS") || myOtpResponse.Status.ToLower().Contains("success") || myOtpResponse.Status.Contains("SUCCESS-Pending"))
                {
                    panelWait.gameObject.SetActive(false);
                    PlayerPrefs.SetString("phonenumber", inputPhoneNumber.text);
                    StartCoroutine(IEinsertMobile());
                    panelPhoneNumber.gameObject.SetActive(false);
                    panelSmsCode.gameObject.SetActive(true);
                    mySolroliaApi.dailyGift();
                    // Started by name so that correctNumber can stop it with
                    // StopCoroutine("IEchorno"); a string stop only affects coroutines that were
                    // started by name.
                    StartCoroutine("IEchorno");
                    
                }
                else if (myOtpResponse.Status.Contains("request already exist") || myOtpResponse.Status.ToLower().Contains("request already exist"))
                {
                    panelWait.gameObject.SetActive(false);
                    panelError.gameObject.SetActive(true);
                    txtMessage.text = "لطفا چند لحظه دیگر امتحان نمایید";
                }
                else if (myOtpResponse.Status.Equals("MNP DATA NOT AVAILABLE") || myOtpResponse.Status.ToLower().Equals("MNP DATA NOT AVAILABLE"))
                {
                    panelWait.gameObject.SetActive(false);
                    panelError.gameObject.SetActive(true);
                    txtMessage.text = "اپراتور شما پشتیبانی نمی شود";
                }
                else if (myOtpResponse.Status.Equals("Invalid Mobile Number") || myOtpResponse.Status.ToLower().Equals("Invalid Mobile Number"))
                {
                    panelWait.gameObject.SetActive(false);
                    panelError.gameObject.SetActive(true);
                    txtMessage.text = "شماره موبایل معتبر نمی باشد";
                }
                else
                {
                    panelWait.gameObject.SetActive(false);
                    panelError.gameObject.SetActive(true);
                    // Any status not matched above is shown raw after a "Status:" prefix.
                    txtMessage.text = "Status:" + myOtpResponse.Status;
                }
            }
            else
            {
                // A null parse result is reported with the connectivity message.
                panelWait.gameObject.SetActive(false);
                panelError.gameObject.SetActive(true);
                txtMessage.text = "لطفا اتصال اینترنت خود را چک کنید";
            }


        }
    }
    



	/// <summary>
	/// Runs in two stages. The first post to RequestInApp treats "Subscribed" as already
	/// registered. "NotSubscribed" triggers a second post to OtpCharge, and a success there opens
	/// the SMS panel chosen by sale and starts the countdown.
	/// </summary>
	IEnumerator IEgenerate(string code)
    {
        Debug.Log("sale is >>>"+ sale);
        panelWait.gameObject.SetActive(true);
        WWWForm loginUserForm = new WWWForm();
        loginUserForm.AddField("MobileNumber", inputPhoneNumber.text);

        loginUserForm.AddField("Price", 0);


        WWW mySql = new WWW("http://203.0.113.10/moshtary/MenchBaz/Operator/AppPurches.php?f=RequestInApp", loginUserForm);

        yield return mySql;
        Debug.Log(mySql.text);
        if (mySql.error == null)
        {

            Otpresponse myOtpResponse = JsonMapper.ToObject<Otpresponse>(mySql.text.Trim());

            if (myOtpResponse != null)
            {
                // Equals is exact and case-sensitive, so a differently cased "subscribed" falls to
                // the final else and is shown raw.
                if (myOtpResponse.Status.Equals("Subscribed"))
                {
                    sale = 0;
                    PlayerPrefs.SetInt("isregister", 1);
                    panelPhoneNumber.gameObject.SetActive(false);
                    panelWait.SetActive(false);
                }
                else if (myOtpResponse.Status.Equals("NotSubscribed"))
                {
                    sale = 0;
                    PlayerPrefs.SetInt("isregister", 0);
                    WWWForm loginUserForm2 = new WWWForm();
                    loginUserForm2.AddField("MobileNumber", inputPhoneNumber.text);
                    loginUserForm2.AddField("Price", 0);
                    // The second request sends the same number and Price 0, this time to OtpCharge
                    // on core.php.
                    WWW mysql = new WWW("http://203.0.113.10/moshtary/MenchBaz/Operator/core.php?f=OtpCharge", loginUserForm2);
                    yield return mysql;
                    print("<<< generate shod>>>");
                    print("json is setting: " + mysql.text);
                    if (mysql.error == null)
                    {

                        Otpresponse myOtpResponse2 = JsonMapper.ToObject<Otpresponse>(mysql.text.Trim());

                        if (myOtpResponse2!=null)
                        {
                            if (myOtpResponse2.Status.Contains("SUCCESS"))
                            {
                                panelWait.gameObject.SetActive(false);
                                // sale is read after the yield above, so a SetSale call made while
                                // the request was pending decides which panel opens.
                                if (sale==0)
                                {
                                    PlayerPrefs.SetString("phonenumber", inputPhoneNumber.text);
                                    StartCoroutine(IEinsertMobile());
                                    panelPhoneNumber.gameObject.SetActive(false);
                                    panelSmsCode.gameObject.SetActive(true);
                                }
                                else if(sale==1)
                                {
                                    panelSmsCodeStore.gameObject.SetActive(true);
                                }
                                StartCoroutine("IEchorno");
                            }
                            else if (myOtpResponse2.Status.Contains("request already exist"))
                            {
                                panelWait.gameObject.SetActive(false);
                                panelError.gameObject.SetActive(true);
                                txtMessage.text = "لطفا چند لحظه دیگر امتحان نمایید";
                            }
                            else if (myOtpResponse2.Status.Equals("MNP DATA NOT AVAILABLE"))
                            {
                                panelWait.gameObject.SetActive(false);
                                panelError.gameObject.SetActive(true);
                                txtMessage.text = "اپراتور شما پشتیبانی نمی شود";
                            }
                            else if (myOtpResponse2.Status.Equals("Invalid Mobile Number"))
                            {
                                panelWait.gameObject.SetActive(false);
                                panelError.gameObject.SetActive(true);
                                txtMessage.text = "شماره موبایل معتبر نمی باشد";
                            }
                            else
                            {
                                panelWait.gameObject.SetActive(false);
                                panelError.gameObject.SetActive(true);
                                txtMessage.text = "Status:" + myOtpResponse2.Status;
                            }
                        }
                        else
                        {
                            panelWait.gameObject.SetActive(false);
                            panelError.gameObject.SetActive(true);
                            txtMessage.text = "لطفا اتصال اینترنت خود را چک کنید";
                        }

                    }
                    else
                    {
                        // A transport error on the second request only logs and hides the wait
                        // panel; no error panel is shown.
                        print("ERORR>>>" + mysql.error);
                        panelWait.gameObject.SetActive(false);
                    }
                }
                else if (myOtpResponse.Status.Equals("Invalid Mobile Number"))
                {
                  
                    // An invalid number reopens the phone panel under the error so the user can
                    // type it again.
                    panelWait.gameObject.SetActive(false);
                    panelPhoneNumber.gameObject.SetActive(true);
                    panelError.gameObject.SetActive(true);
                    txtMessage.text = "شماره موبایل معتبر نمی باشد";
                }
                else {
                    panelWait.gameObject.SetActive(false);
                    panelPhoneNumber.gameObject.SetActive(true);
                    panelError.gameObject.SetActive(true);
                    txtMessage.text = myOtpResponse.Status;
                }
			}
			else
			{
				panelWait.gameObject.SetActive(false);
                panelError.gameObject.SetActive(true);
                txtMessage.text = "لطفا اتصال اینترنت خود را چک کنید";
			}


        }
        else
        {
            panelWait.SetActive(false);
            print("ERORR>>>"+ mySql.error);
        }
  
		
	   

	}

    #region NEw true charge method
    /// <summary>
    /// Sets the persistent generate flag to 1 before the subscription check, so that IEsubscriber
    /// requests an SMS code if the number is not subscribed. IEsubscriber clears the flag when it
    /// finishes.
    /// </summary>
    public void Generate(string code)// subscribe
    {
        PlayerPrefs.SetInt("generate", 1);
        StartCoroutine(IEsubscriber(inputPhoneNumber.text));
    }
    /// <summary>
    /// Posts the stored number, the text in inputSmsCode and Price 0 to OtpConfirm after a 0.1
    /// second wait. The success branch depends on sale.
    /// </summary>
    IEnumerator IEconfirm()
    {
        Debug.Log("sale is>>"+sale + " start confirm");
        yield return new WaitForSeconds(0.1f);
        WWWForm loginUserForm = new WWWForm();
        // Falls back to "09" when no number has been stored.
        loginUserForm.AddField("MobileNumber", PlayerPrefs.GetString("phonenumber", "09"));
        loginUserForm.AddField("ConfirmCode", inputSmsCode.text);
        loginUserForm.AddField("Price", 0);
        // The PIN is masked in the log line.
        print("MOBILE>>>" + PlayerPrefs.GetString("phonenumber", "09") + "   PIN>>" + "****" + "   OTP>>>" + otp_tx_id);
        WWW mysql = new WWW("http://203.0.113.10/moshtary/MenchBaz/Operator/AppPurches.php?f=OtpConfirm", loginUserForm);
        Debug.Log("aval return value");
        yield return mysql;
        print("<<confirm shod>>");
        print("json is setting: " + mysql.text);
        if (mysql.error == null)
        {
            Otpresponse myOtpResponse = JsonMapper.ToObject<Otpresponse>(mysql.text.Trim());
            
            if (myOtpResponse != null)
            {
                if (myOtpResponse.Status.Contains("SUCCESS"))
                {
                    panelWait.gameObject.SetActive(false);
                    if (sale == 0)
                    {
                        panelPhoneNumber.gameObject.SetActive(false);
                        panelSmsCode.gameObject.SetActive(false);
                        PlayerPrefs.SetInt("isregister", 1);
                        // Replaces the stored number with the MobileNumber from the reply. Save
                        // flushes the prefs before IEinsertMobileConfirm reads the key.
                        PlayerPrefs.SetString("phonenumber", myOtpResponse.MobileNumber);
                        PlayerPrefs.Save();
                        StartCoroutine(IEinsertMobileConfirm());
                    }
                    else if (sale == 1)
                    {
                        panelSmsCodeStore.gameObject.SetActive(false);
                    }
                   
                }
                else if(myOtpResponse.Status.Contains("INVALID TransactionPIN"))
                {
                    // A rejected code marks the player unregistered again.
                    PlayerPrefs.SetInt("isregister", 0);
                    panelWait.gameObject.SetActive(false);
                    panelError.gameObject.SetActive(true);
                    txtMessage.text = "کد وارد شده اشتباه است";
                }
				else{
					panelWait.gameObject.SetActive(false);
					panelError.gameObject.SetActive(true);
					txtMessage.text =  myOtpResponse.Status;
				}

            }
            else
            {
                panelWait.gameObject.SetActive(false);
				panelError.gameObject.SetActive(true);
                txtMessage.text = "لطفا اتصال اینترنت خود را چک کنید";
            }
        }
        else
        {
            print("ERORR>>>" + mysql.error);
            panelWait.gameObject.SetActive(false);
        }
    }



    /// <summary>
    /// ///////////////////////new method PURCHASE  In store///////////
    /// </summary>
    public void appPurches(int price)
    {
        // requestedCoin is kept here so that the confirm, consume and retry steps reuse the same
        // price.
        panelWait.SetActive(true);
        requestedCoin = price;
        StartCoroutine(AppPurchesIEnumerator(price));
    }

    /// <summary>
    /// Requests a purchase code for the given price. A SUCCESS status opens the store SMS panel and
    /// restarts the shop countdown.
    /// </summary>
    IEnumerator AppPurchesIEnumerator(int price)
    {
        WWWForm form = new WWWForm();
        form.AddField("MobileNumber", PlayerPrefs.GetString("phonenumber", "09"));
        form.AddField("Price", price);
        string url = "http://203.0.113.10/moshtary/MenchBaz/Operator/AppPurches.php?f=RequestInApp";
        WWW server = new WWW(url, form);
        yield return server;
        // Yielding a WWW resumes only when it is done, so this block always runs.
        if (server.isDone)
        {
            Debug.Log("error ===> " + server.error + "text ===> " + server.text);
            // On error this shows a general message, and the check below then replaces it with the
            // connectivity message.
            if (server.error != null)
            {
                panelWait.SetActive(false);
                panelError.SetActive(true);
                txtMessage.text = "خطایی رخ داده است";
            }

            panelWait.SetActive(false);

            if (server.error != null)
            {
                panelWait.gameObject.SetActive(false);
                panelError.gameObject.SetActive(true);
                txtMessage.text = "لطفا اتصال اینترنت خود را چک کنید";
            }
            else
            {
                // The reply is wrapped in brackets so that a single JSON object parses as a
                // one-element array; for example, {"Status":"SUCCESS"} becomes
                // [{"Status":"SUCCESS"}] with JO.Count 1, and JO[0] reads it.
                string json = "[" + server.text.Trim() + "]";
                JsonData JO = JsonMapper.ToObject(json);

                if (JO.Count > 0)
                {
                    if (JO[0]["Status"].ToString().Contains("SUCCESS"))
                    {
                        panelWait.SetActive(false);
                        panelSmsCodeStore.SetActive(true);
                        // Stopping by name before restarting keeps two countdowns from writing the
                        // same label at once.
                        StopCoroutine("IEchornoShop");
                        StartCoroutine("IEchornoShop");
                    }
                    else if (JO[0]["Status"].ToString().Contains("51035"))
					{

                        Debug.Log(server);
                        panelWait.SetActive(false);
                        panelSmsCodeStore.SetActive(true);

                    }
					else
					{
						Debug.Log(server);
						panelError.SetActive(true);
						txtMessage.text = "خطایی رخ داده است";
					}

                }
                else
                {
                    Debug.Log(server);
                    panelError.SetActive(true);
                    txtMessage.text = "خطایی رخ داده است";
                }

            }

        }
    }

    /// <summary>
    /// Confirms the store code using the price remembered by appPurches.
    /// </summary>
    public void ConfrimShop()
    {
        panelWait.SetActive(true);
        StartCoroutine(confirmCodeEnumerator(requestedCoin));
    }
    /// <summary>
    /// Posts the number, the price and the code from inputSmsCodeStore to OtpConfirm, then branches
    /// on Status substrings in order.
    /// </summary>
    IEnumerator confirmCodeEnumerator(int price)
    {
        WWWForm form = new WWWForm();
        form.AddField("MobileNumber", PlayerPrefs.GetString("phonenumber", "09"));
        form.AddField("Price", price);
        form.AddField("ConfirmCode", inputSmsCodeStore.text);

        WWW server = new WWW("http://203.0.113.10/moshtary/MenchBaz/Operator/AppPurches.php?f=OtpConfirm", form);

        yield return server;
        if (server.isDone)
        {
            Debug.Log("error ===> " + server.error + "text ===> " + server.text);

            panelWait.SetActive(false);

            if (server.error != null)
            {
                panelWait.gameObject.SetActive(false);
                panelError.gameObject.SetActive(true);
                txtMessage.text = "لطفا اتصال اینترنت خود را چک کنید";
            }
            else
            {
                string json = "[" + server.text.Trim() + "]";

                panelWait.SetActive(false);
                {
                    JsonData JO = JsonMapper.ToObject(json);
                    if (JO.Count > 0)
                    {
                        // SUCCESS is tested first, so a status that also contains "TRANSACTION"
                        // counts as success. The wait panel is shown again because Consume
                        // continues the purchase.
                        if (JO[0]["Status"].ToString().Contains("SUCCESS"))
                        {
                            panelWait.SetActive(true);
                            panelSmsCodeStore.SetActive(false);
                            Consume();

                        }
                        else if (JO[0]["Status"].ToString().Contains("TRANSACTION"))
                        {
                            Debug.Log(server);
                            panelError.SetActive(true);
                            txtMessage.text = "لطفا کد را به درستی وارد کنید";

                        }
                        else if (JO[0]["Status"].ToString().Contains("51035"))
                        {

                            Debug.Log(server);
                            panelError.SetActive(true);
                            txtMessage.text = "کد برای شما ارسال شده است";
                            appPurches(requestedCoin);
                        }
                        else if (JO[0]["Status"].ToString().Contains("No Otp Request"))
                        {

                            Debug.Log(server);
                            panelError.SetActive(true);
                            txtMessage.text = "کد مجدد به شما ارسال شد";
                            appPurches(requestedCoin);

                        }
                        else if (JO[0]["Status"].ToString().Contains("SVC213"))
                        {

                            Debug.Log(server);
                            panelError.SetActive(true);
                            txtMessage.text = "موجودی شما کافی نیست لطفا خط خود را شارژ کنید";
                            panelSmsCodeStore.SetActive(false);

                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Reads requestedCoin when it is called, so the price must be set first by appPurches or
    /// QueryChargeIEnumerator.
    /// </summary>
    public void Consume()
    {
        panelWait.SetActive(true);
        StartCoroutine(ConsumeIEnumerator(requestedCoin));
    }

    /// <summary>
    /// Posts the purchase to Consume and, on a success status, credits coins to PlayerPrefs
    /// according to the price.
    /// </summary>
    IEnumerator ConsumeIEnumerator(int price)
    {
        WWWForm form = new WWWForm();
        form.AddField("MobileNumber", PlayerPrefs.GetString("phonenumber", "09"));
        form.AddField("Price", price);
        WWW server = new WWW("http://203.0.113.10/moshtary/MenchBaz/Operator/AppPurches.php?f=Consume", form);
        yield return server;
        if (server.isDone)
        {
            Debug.Log("error ===> " + server.error + "text ===> " + server.text);
            panelWait.SetActive(false);
            if (server.error != null)
            {
                panelWait.gameObject.SetActive(false);
                panelError.gameObject.SetActive(true);
                txtMessage.text = "لطفا اتصال اینترنت خود را چک کنید";
            }
            else
            {
                string json = "[" + server.text.Trim() + "]";

                panelWait.SetActive(false);
                {
                    JsonData JO = JsonMapper.ToObject(json);
                    if (JO.Count > 0)
                    {
                        // The lower-case "success" test alone already covers the other two
                        // conditions, so any casing passes.
                        if (JO[0]["Status"].ToString().ToLower().Contains("successfully")
                            || JO[0]["Status"].ToString().ToLower().Contains("success") || JO[0]["Status"].ToString().Contains("SUCCESS"))
                        {
                            panelWait.SetActive(false);
                            panelSmsCodeStore.SetActive(false);
                            panelPurches.SetActive(true);

                            // Maps price to coins: 1000 gives 2000, 5000 gives 14000 and 10000
                            // gives 40000. For example, 500 stored coins with requestedCoin 5000
                            // become 14500. Any other price still opens panelPurches but adds
                            // nothing and leaves PurchesText unchanged.
                            if (requestedCoin == 1000)
                            {
                                // GetInt without a default returns 0 when "coin" is missing, so
                                // the first purchase starts from zero.
                                PlayerPrefs.SetInt("coin", PlayerPrefs.GetInt("coin") + 2000);
                                PurchesText.text = "2000 سکه به شما اضافه شد";
                            }
                            else if (requestedCoin == 5000)
                            {
                                PlayerPrefs.SetInt("coin", PlayerPrefs.GetInt("coin") + 14000);
                                PurchesText.text = "14000 سکه به شما اضافه شد";
                            }
                            else if (requestedCoin == 10000)
                            {
                                PlayerPrefs.SetInt("coin", PlayerPrefs.GetInt("coin") + 40000);
                                PurchesText.text = "40000 سکه به شما اضافه شد";
                            }

                        }

                        else
                        {
                            Debug.Log(server);
                            panelError.SetActive(true);
                            txtMessage.text = "  خطا یی رخ داده است";
                        }

                    }
                    else
                    {
                        Debug.Log(server);
                        panelError.SetActive(true);
                        txtMessage.text = "خطا یی رخ داده است";
                    }
                }

            }
        }
    }
    /// <summary>
    /// Asks the server for the remaining charge on the stored number and consumes it when the value
    /// is above 1.
    /// </summary>
    public void QuerCharge()
    {
        StartCoroutine(QueryChargeIEnumerator());
    }

    IEnumerator QueryChargeIEnumerator()
    {
        WWWForm form = new WWWForm();
        form.AddField("MobileNumber", PlayerPrefs.GetString("phonenumber", "09"));
        WWW server = new WWW("http://203.0.113.10/moshtary/MenchBaz/Operator/AppPurches.php?f=Charge", form);
        yield return server;
        if (server.isDone)
        {
            Debug.Log("error ===> " + server.error + "text ===> " + server.text);

            panelWait.SetActive(false);
            if (server.error != null)
            {
                panelWait.gameObject.SetActive(false);
            }
            else
            {
                // Uses the same bracket wrapping as the purchase parsers, so JO[0] is the reply
                // object.
                string json = "[" + server.text + "]";
                JsonData JO = JsonMapper.ToObject(json);
                if (JO.Count > 0)
                {
                    string status = JO[0]["Status"].ToString();
                    // Remained must be an integer string for the int.Parse calls below.
                    string validite = JO[0]["Remained"].ToString();
                    // This test is case-sensitive and needs "Successfully" exactly.
                    if (status.Contains("Successfully"))
                    {
                        panelWait.SetActive(false);
                        Debug.Log(validite + " << ");
                        // A Remained of "5000" sets requestedCoin to 5000, and Consume then
                        // credits 14000 coins; values of 1 or less do nothing.
                        if (int.Parse(validite) > 1)
                        {
                            requestedCoin = int.Parse(validite);
                            Consume();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Counts down 300 seconds, showing minutes and seconds with D2 padding; for example, 125 shows
    /// "02:05". The loop ends on "00:01", and after one more second it shows "00:00", then restores
    /// the label and enables the retry button.
    /// </summary>
    IEnumerator IEchornoShop()
    {
       int deltaTime = 300;
        txtBtnRetryShop.fontSize = 35;

        while (deltaTime > 0)
        {
            var m = deltaTime / 60;
            var s = deltaTime % 60;

            txtBtnRetryShop.text = m.ToString("D2") + ":" + s.ToString("D2");
            yield return new WaitForSeconds(1);
            deltaTime--;
        }
        yield return new WaitForSeconds(1);
        txtBtnRetryShop.text = "00:00";
        yield return new WaitForSeconds(0.1f);
        txtBtnRetryShop.fontSize = 21;
        txtBtnRetryShop.text = "درخواست دوباره";
        btnRetrySendShop.interactable = true;
    }

    /// <summary>
    /// Re-enables the retry button, reopens the store panel and resends the request at the same
    /// price.
    /// </summary>
    public void RequestAgain()
    {
        btnRetrySendShop.interactable = true;

        panelSmsCodeStore.SetActive(true);
        appPurches(requestedCoin);
    }
	#endregion
    #region old charge method
	/// <summary>
	/// An empty code shows an error and sends nothing; otherwise the wait panel is shown and
	/// IEconfirm posts the code.
	/// </summary>
	public void Confirm()
    {
        Debug.Log("start confirm");
        if (inputSmsCode.text == string.Empty)
        {
            Debug.Log("error");
            panelError.gameObject.SetActive(true);
            txtMessage.text = "لطفا کد چهار رقمی را وارد کنید";
        }
        else
        {
            Debug.Log("startIE");
            panelWait.gameObject.SetActive(true);
            btnOk.interactable = true;
            StartCoroutine(IEconfirm());
        }

    }
    #endregion
    /// <summary>
    /// Stores whatever was typed, including an empty string, each time editing ends; later steps
    /// read the number from this key.
    /// </summary>
    void endPhoneNumberEdit(string arg0)
    {
        print(arg0);
        strPhoneNumber = arg0;
        PlayerPrefs.SetString("phonenumber", strPhoneNumber);
        PlayerPrefs.Save();
        print("PHONE NUMBER" + PlayerPrefs.GetString("phonenumber", "09"));
    }

    /// <summary>
    /// Both end-edit handlers write to the same field, so the last edited code field wins.
    /// </summary>
    void endPasswordEdit(string arg0)
    {
        strSmsCode = arg0;
        print("SmsCode entered");
    }

    void endPasswordStoreEdit(string arg0)
    {
        strSmsCode = arg0;
        print("SmsCode entered");
    }

    //retry
    public void correctNumber()
    {
        // Returns to phone entry. Stopping by name works because every IEchorno start in this
        // class uses its name.
        panelPhoneNumber.gameObject.SetActive(true);
        panelSmsCode.gameObject.SetActive(false);
        StopCoroutine("IEchorno");
    }
    
    /// <summary>
    /// Same 300-second countdown as IEchornoShop, but it pauses 0.2 seconds before showing its own
    /// retry label and enabling btnRetrySend.
    /// </summary>
    IEnumerator IEchorno()
    {
        int deltaTime = 300;
        txtBtnRetry.fontSize = 35;

        while (deltaTime > 0)
        {
            var m = deltaTime / 60;
            var s = deltaTime % 60;

            txtBtnRetry.text = m.ToString("D2") + ":" + s.ToString("D2");
            yield return new WaitForSeconds(1);
            deltaTime--;
        }
		yield return new WaitForSeconds(1);
        txtBtnRetry.text = "00:00";

		yield return new WaitForSeconds(0.2f);
        txtBtnRetry.fontSize = 21;
        txtBtnRetry.text = "تصحیح شماره";
        btnRetrySend.interactable = true;

    }

    /// <summary>
    /// Posts the stored number with a Persian-calendar date and the local time. Fields are not
    /// zero-padded, so 9 hours, 5 minutes and 7 seconds is sent as "9:5:7". A reply of exactly
    /// "done" sets sendphonenumber to 1.
    /// </summary>
    public IEnumerator IEinsertMobile()
    {
        WWWForm transissionForm = new WWWForm();
        transissionForm.AddField("mobile", PlayerPrefs.GetString("phonenumber", "09"));
        mydate = System.DateTime.Now;
        System.Globalization.PersianCalendar mydatefarsi = new System.Globalization.PersianCalendar();
        transissionForm.AddField("date", mydatefarsi.GetYear(mydate).ToString() + "/" + mydatefarsi.GetMonth(mydate) + "/" + mydatefarsi.GetDayOfMonth(mydate));
        transissionForm.AddField("time", mydate.Hour.ToString() + ":" + mydate.Minute.ToString() + ":" + mydate.Second.ToString());


        WWW mysql = new WWW("http://203.0.113.10/moshtary/MenchBaz/Operator/InsertMobile.php", transissionForm);
        yield return mysql;
        if (mysql.text.Equals("done"))
        {
            PlayerPrefs.SetInt("sendphonenumber", 1);
        }
        print("MOBILE" + mysql.text);
    }

    /// <summary>
    /// Posts the number with a Persian-calendar date and stores the MaxId from the first element of
    /// the reply as userid. IEsubscriber starts it only when userid is missing.
    /// </summary>
    public IEnumerator IEinsertMobileConfirm()
    {
        Debug.Log("<<<<Insertmobile start validate>>>");
        WWWForm transissionForm = new WWWForm();
        transissionForm.AddField("mobile", PlayerPrefs.GetString("phonenumber", "09"));

        mydate = DateTime.Now;
        System.Globalization.PersianCalendar pc = new System.Globalization.PersianCalendar();
        string strdate = pc.GetYear(mydate).ToString() + "/" + pc.GetMonth(mydate) + "/" + pc.GetDayOfMonth(mydate);
        transissionForm.AddField("date", strdate);
        print("<<<STRPHONE:" + PlayerPrefs.GetString("phonenumber", "09") + "||DATE:" + strdate + ">>>");
        WWW mysql = new WWW("http://203.0.113.10/moshtary/MenchBaz/Operator/InsertValidateMobile.php", transissionForm);

        yield return mysql;
        if (mysql.error == null)
        {
            // Unlike the purchase parsers, the reply is not wrapped in brackets, so data[0]
            // indexes the server's own array.
            JsonData data = JsonMapper.ToObject(mysql.text);
            if (data.Count > 0)
            {
                string id = data[0]["MaxId"].ToString();
                Debug.Log("MaxID>>>>" + id);
                PlayerPrefs.SetInt("userid", int.Parse(id));
            }
        }
        print(">>>>>MOBILE>>>>" + mysql.text);
        // The wait panel is hidden whether or not the request succeeded.
        panelWait.gameObject.SetActive(false);
    }

    /// <summary>
    /// Checks the subscription status of the given number. Subscribed marks the player registered,
    /// calls dailyGift and fills userid if missing. NotSubscribed shows the phone panel and then
    /// either requests a code, when the generate flag is set, or clears the stored number.
    /// </summary>
    public IEnumerator IEsubscriber(string mobile)
    {
        WWWForm loginUserForm = new WWWForm();
        loginUserForm.AddField("MobileNumber", mobile);
        loginUserForm.AddField("Price", 0);
        WWW mysql = new WWW("http://203.0.113.10/moshtary/MenchBaz/Operator/AppPurches.php?f=IsUserSubscribed", loginUserForm);
        yield return mysql;
        print("<<< cheeck subescribe>>");
        print("json is setting: " + mysql.text);
        if (mysql.error == null)
        {
            Otpresponse myOtpResponse = JsonMapper.ToObject<Otpresponse>(mysql.text.Trim());

            if (myOtpResponse != null)
            {
                if (myOtpResponse.Status.Equals("Subscribed"))
                {
                    sale = 0;
                    PlayerPrefs.SetInt("isregister", 1);
                    panelPhoneNumber.gameObject.SetActive(false);
                    panelWait.SetActive(false);
                    mySolroliaApi.dailyGift();
                    if (!PlayerPrefs.HasKey("userid"))
                    {
                        StartCoroutine(IEinsertMobileConfirm());
                    }
                }
                else if (myOtpResponse.Status.ToLower().Equals("notsubscribed") || myOtpResponse.Status.Equals("notsubscribed"))
                {
                    PlayerPrefs.SetInt("isregister", 0);
                    panelPhoneNumber.gameObject.SetActive(true);
                    panelWait.SetActive(false);
                    if (PlayerPrefs.GetInt("generate") == 1)
                    {
                        // The flag is cleared as soon as GenerateCode starts, so one Generate call
                        // requests one code.
                        StartCoroutine(GenerateCode("TELSUBCTELBASKETBA"));
                        PlayerPrefs.SetInt("generate", 0);
                    }
                    else
                    {
                        // Clearing the key makes later reads of "phonenumber" fall back to "09".
                        PlayerPrefs.SetString("phonenumber", string.Empty);

                    }
                    sale = 0;
                }

                else
                {
                    panelWait.gameObject.SetActive(false);
                    panelPhoneNumber.gameObject.SetActive(true);
                    panelError.gameObject.SetActive(true);
                    txtMessage.text = myOtpResponse.Status;
                }

            }
            else
            {
                panelWait.gameObject.SetActive(false);
                panelError.gameObject.SetActive(true);
                txtMessage.text = "لطفا اتصال اینترنت خود را چک کنید";
            }


        }
        else
        {
            print("ERORR>>>" + mysql.error);
            panelWait.SetActive(false);
        }
        // The flag is reset after every outcome, including errors, so the flag set by Generate
        // affects only one check.
        PlayerPrefs.SetInt("generate", 0);
    }


    /// <summary>
    /// Splits the SMS text on runs of non-digits and takes the second piece. "Code 4821 valid"
    /// splits into "", "4821" and "", giving 4821. "12 x 34" splits into "12" and "34", giving 34.
    /// A null or digit-free SMS gives fewer than two pieces, so nothing changes.
    /// </summary>
    public void readString()
    {
        string str = strSmsFromMobile ?? string.Empty;
        string[] s = System.Text.RegularExpressions.Regex.Split(str, @"\D+");
        if (s.Length < 2) return;
        inputFiledSmsTxt.text = s[1];
        strSmsCode = s[1];
    }

    /// <summary>
    /// sale decides which SMS panel IEgenerate opens and what IEconfirm does on success.
    /// </summary>
    public void SetSale(int isale)
    {
        sale = isale;
    }

    public void SetCoin(int iCoin)
    {
        coin = iCoin;
    }

    public void SetSms(string iSms)
    {
        strSmsFromMobile = iSms;
    }

    //chek expire 
    IEnumerator IEexpire()
    {
        // A reply of exactly "Yes" stores expire 1 and shows the expire panel, and exactly "No"
        // stores 0 and hides it; any other text, including trailing whitespace, changes nothing.
        WWW mysql = new WWW("http://203.0.113.10/moshtary/MenchBaz/ExpireStatus.php");
        yield return mysql;
        if (mysql.error == null)
        {
            print("<<START TEST EXPIRE>> WWW.TEXT>>>[" + mysql.text + "]");
            if (mysql.text.Equals("Yes"))
            {
                PlayerPrefs.SetInt("expire", 1);
                panelExpire.gameObject.SetActive(true);
            }
            if (mysql.text.Equals("No"))
            {
                PlayerPrefs.SetInt("expire", 0);
                panelExpire.gameObject.SetActive(false);
            }
        }
        else
        {
            print("ERORR>>>" + mysql.error);
        }
    }
}



/// <summary>
/// Target type for JsonMapper.ToObject, which fills these properties from reply keys with the same
/// names.
/// </summary>
public class Otpresponse
{
    public string MobileNumber { get; set; }
    public string Status { get; set; }
}

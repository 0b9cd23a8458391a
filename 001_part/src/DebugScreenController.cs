/*
 * Runs a keypad screen where the player types a code of up to eight characters and submits it to a
 * remote unlock endpoint. Key presses build the code in the input field. CodeAccepted starts a
 * coroutine that builds a JSON request with the device id, a Unix timestamp and a SHA-1 checksum,
 * sends it with an HTTP PUT and reads the JSON reply. Depending on what the reply says was
 * unlocked, the coroutine either updates the saved data, raises OnCodeValid and hides the screen,
 * or raises OnCodeInvalid and reports the failure.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System;
using DarkTonic.MasterAudio;


public class DebugScreenController : MonoBehaviour {

	/// <summary>
	/// Awake asserts that exactly this many button labels are assigned.
	/// </summary>
	const int MAX_NUMBER_OF_BUTTONS = 9;

	public InputField codeField; // the field that holds the code being inputted and sent
    public UnityEvent OnCodeValid, OnCodeInvalid;

    public Text[] buttonTexts;

    public Text statusText;

	/// <summary>
	/// Request body serialised with Json.NET; its field names become the JSON keys sent to the
	/// endpoint.
	/// </summary>
	public class UnlockRequestJSON {
		public string code;
		public string device_id;
		public string timestamp;
		public string cs;
	}

	/// <summary>
	/// Reply body: a status of "success" selects the unlock branch, and what_unlocked names the
	/// unlock.
	/// </summary>
	public class UnlockResponseJSON {
		public string status;
		public string failure_reason;
		public string what_unlocked;
	}

    public void Awake () {
        Assert.assert (buttonTexts.Length == MAX_NUMBER_OF_BUTTONS, "buttonTexts.Length == 9");

        codeField.text = string.Empty;

        for (int i = 0; i < MAX_NUMBER_OF_BUTTONS; i++) {
            // Labels the buttons 1 to 9: index 0 gets 1 and index 8 gets 9.
            buttonTexts [i].text = string.Empty + (i+1);
        }

        statusText.text = string.Empty;
    }

    public void Start () {
        MasterAudio.PlaySound ("Computer Voice", 1f, null, 0f, "Login Required");
    }

    public void CodeAccepted () {
		StartCoroutine (_SendUnlockRequest (codeField.text));
    }

    public void ClearCode () {
        MasterAudio.PlaySound ("Code Screen", 1f, null, 0f, "Button Press");
        codeField.text = "";
    }

    /// <summary>
    /// Appends the pressed button's label; once the code grows past 8 characters, the first
    /// character is dropped and the next 8 are kept, so "12345678" plus "9" becomes "23456789".
    /// </summary>
    public void CodeButtonPressed (Text characterText) {
        MasterAudio.PlaySound ("Code Screen", 1f, null, 0f, "Button Press");
        codeField.text += characterText.text;

        if (codeField.text.Length > 8) {
        	codeField.text = codeField.text.Substring (1, 8);
        }
    }

    IEnumerator _SendUnlockRequest (string code) {
    	string deviceID = SystemInfo.deviceUniqueIdentifier;

		// The timestamp is whole seconds since the Unix epoch in UTC, truncated to an int and sent
		// as a decimal string.
		System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
		int time = (int)(System.DateTime.UtcNow - epochStart).TotalSeconds;

		UnlockRequestJSON entry = new UnlockRequestJSON ();
		entry.device_id = deviceID;
		entry.code = code; 
		entry.timestamp = string.Empty + time;
		// cs is the SHA-1 of the shared secret followed by the code, device id and timestamp in
		// that order, so any change to a field or to the order changes the checksum.
		entry.cs = SHA1Util.SHA1HashStringForUTF8String (FastestTimeSender.secret + entry.code + entry.device_id + entry.timestamp);
		
        statusText.text = "INTERNETING...";
        
		var json = JsonConvert.SerializeObject (entry);

		string url = FastestTimeSender.apiURL + "/v1/unlocks/unlock_request";

		// The using block disposes the request when the coroutine leaves it, after the reply has
		// been handled.
		using (UnityWebRequest www = UnityWebRequest.Put(url, json))
		{
			www.SetRequestHeader("Content-Type", "application/json");
			yield return www.Send();

			// Only transport failures take this branch; a reply with any HTTP status goes on to be
			// parsed below.
			if(www.isNetworkError) {
                GameManagement.GetInstance ().ShowError ("Failure connecting: " + www.error, "ERROR");
                statusText.text = string.Empty;
            }
			else {
                UnlockResponseJSON j = JsonConvert.DeserializeObject (www.downloadHandler.text, typeof(UnlockResponseJSON)) as UnlockResponseJSON;

                // A body that does not parse into the reply type gives null and is treated as an
                // invalid code.
                if (j == null) {
                    GameManagement.GetInstance ().ShowError ("Failed: Response could not be parsed (contact support)", "ERROR");
                    MasterAudio.PlaySound ("Computer Voice", 1f, null, 0f, "Login Rejected");
					OnCodeInvalid.Invoke();
					statusText.text = string.Empty;
                }
				else if(j.status == "success") {
					if (j.what_unlocked == "galaxy") {
							MasterAudio.PlaySound ("Computer Voice", 1f, null, 0f, "Login Granted");
							OnCodeValid.Invoke();
							GameManagement.GetInstance().savedData.allPlanetsUnlocked = true;
							GameManagement.GetInstance ().savedData.Save ();
							GameManagement.GetInstance().ShowNotification ("All planets unlocked!", 4);
							gameObject.SetActive (false);
					} else if (j.what_unlocked == "hats") {
						MasterAudio.PlaySound ("Computer Voice", 1f, null, 0f, "Login Granted");
						OnCodeValid.Invoke();
						// Only hats with isCommon set are added; the others are skipped.
						foreach (HatInfo allHatsInfo in GameManagement.GetInstance().hatInfos) {
							if (!allHatsInfo.isCommon)
								continue;

							GameManagement.GetInstance().savedData.hatIDsUnlocked.AddLast (allHatsInfo.id);
						}
						GameManagement.GetInstance ().savedData.Save ();
						GameManagement.GetInstance().ShowNotification ("All buyable hats unlocked!", 4);
						gameObject.SetActive (false);
					} else if (j.what_unlocked == "everything") {
						MasterAudio.PlaySound ("Computer Voice", 1f, null, 0f, "Login Granted");
						OnCodeValid.Invoke();
						GameManagement.GetInstance ().savedData.UnlockAllItems ();
						GameManagement.GetInstance ().savedData.UnlockAllLevels ();
						GameManagement.GetInstance ().ShowNotification ("Whole game unlocked!", 4);
						gameObject.SetActive (false);
					} else {
						// An unknown unlock name keeps the screen open and counts as an invalid
						// code.
						GameManagement.GetInstance ().ShowError ("Failed: Unexpected unlock '" + j.what_unlocked + "'", "ERROR");
						MasterAudio.PlaySound ("Computer Voice", 1f, null, 0f, "Login Rejected");
						OnCodeInvalid.Invoke();
					}
					// Status text is cleared for every success reply, including one with an
					// unknown unlock.
					statusText.text = string.Empty;

				} else {
					MasterAudio.PlaySound ("Computer Voice", 1f, null, 0f, "Login Rejected");
					OnCodeInvalid.Invoke();
					// For any status other than success, the reply's failure reason stays on
					// screen.
					statusText.text = j.failure_reason;
				}
			}
		}
    }

}

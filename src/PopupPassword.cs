/*
 * Keeps a four-digit room password, shown as four digit labels and mirrored into a text input.
 * Every change path ends in AssignPassword, which rebuilds password from the labels, and Save and
 * Load persist the value through PlayerPrefs.
 */
using UnityEngine;

public class PopupPassword : MonoBehaviour {
	
	private const string PPKey = "CoopRoomPass";
	
	public UIInput passLabel;
	public UILabel passDigit1;
	public UILabel passDigit2;
	public UILabel passDigit3;
	public UILabel passDigit4;
	
	internal string password = string.Empty;
	
	public void RandomPassword(){
		byte[] randomBytes = new byte[4];
		using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider()) {
			rng.GetBytes (randomBytes);
		}
		// Takes a random 32-bit value modulo 10000 and zero-pads it, e.g. 42 becomes 0042, so Set
		// always receives four characters.
		string randomNum = (System.BitConverter.ToUInt32 (randomBytes, 0) % 10000).ToString("0000");
		Set (randomNum);
	}

	public void Set(string pass){
		passDigit1.text = pass.Substring (0, 1);
		passDigit2.text = pass.Substring (1, 1);
		passDigit3.text = pass.Substring (2, 1);
		passDigit4.text = pass.Substring (3, 1);
		AssignPassword ();
	}
	
	public bool Load(){
		string PP = PlayerPrefs.GetString(PPKey, string.Empty);
		int ppInt = 0;
		// Only a stored four-character numeric string is applied. Otherwise nothing changes and
		// the caller gets false.
		if (PP.Length == 4 && int.TryParse (PP, out ppInt)) {
			Set (PP);
			return true;
		}
		return false;
	}

	public static void Save(string password){
		PlayerPrefs.SetString(PPKey, password);
		PlayerPrefs.Save ();
	}
	
	/**
	* Assign Password
	*/
	private void AssignPassword(){
		password = passDigit1.text + passDigit2.text + passDigit3.text + passDigit4.text;
		passLabel.value = password;
	}
	
	/**
	* Callback for Game Password Changed
	*/
	public void OnChange_Password(){
		string currentPassword = password;

		// Input longer than four characters is ignored and the previous password is kept. Shorter
		// input is left-padded with zeros, e.g. 7 becomes 0007.
		if (passLabel.value.Length <= 4) {
			currentPassword = passLabel.value;
		}

		if (currentPassword.Length < 4) {
			currentPassword = currentPassword.PadLeft(4, '0');
		}

		Set (currentPassword);
	}
	
	public void OnClick_Digit1(){
		DigitInc (passDigit1);
	}
	
	public void OnClick_Digit2(){
		DigitInc (passDigit2);
	}
	
	public void OnClick_Digit3(){
		DigitInc (passDigit3);
	}
	
	public void OnClick_Digit4(){
		DigitInc (passDigit4);
	}
	
	private void DigitInc(UILabel digit){
		int num = 0;
		if (int.TryParse (digit.text, out num)) {
			// Wraps 9 back to 0, and a label that does not parse becomes 0.
			if(++num > 9){
				num = 0;
			}
		}
		digit.text = num.ToString ();
		AssignPassword();
	}

}

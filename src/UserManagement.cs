/*
 * Drives the login, sign-up, password-reset and link screens: button handlers load scenes, open
 * configured web pages or start Parse user calls. The Parse callbacks only set errText and
 * successful. Update applies these each frame by copying errText to the error label and loading
 * the main menu on success.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Threading.Tasks;
using Parse;
using System.Collections.Generic;
using System.Linq;

public enum RandomMoveCoordinates {None, XY, XZ, YZ, XYZ};
public enum FadeInOutStatus { In, Out, InOut, In_OutAfterCollision, InAfterCollision, OutAfterCollision, InOutAfterCollision };

public class UserManagement : MonoBehaviour {

	public Text username,email,password;
	public Text error;
	string errText;
	bool successful;
	void Start()
	{
		successful=false;
	}

	/// <summary>
	/// Looks up the configuration row named parseKey and opens its val with extra appended; a
	/// failed query or a missing val opens nothing.
	/// </summary>
	IEnumerator openWebPage(string parseKey,string extra)
	{
		var query =ParseObject.GetQuery("configuration").WhereEqualTo("name",parseKey);
		Task<ParseObject> t=query.FirstAsync();
		while(!t.IsCompleted)
		{
			yield return null;
		}
		if(!t.IsCanceled && !t.IsFaulted)
		{
			string value;
			if(t.Result.TryGetValue<string>("val",out value))
			{
				Application.OpenURL(value+extra);
			}
		}
	}
	
	public void call_help_scene()
	{
		Application.LoadLevel("help");
	}
	
	public void call_terms_of_service()
	{
		StartCoroutine(openWebPage("tos",string.Empty));
	}
	
	public void call_privacy_policy()
	{
		StartCoroutine(openWebPage("privacy",string.Empty));
	}

	public void call_completion_form()
	{
		// Sends the username, escaped, and user object id as query parameters.
		string extra="?SQF_GAMER="+System.Uri.EscapeDataString(ParseUser.CurrentUser.Username)+"&SQF_COMPLETIONCODE="+ParseUser.CurrentUser.ObjectId;
		StartCoroutine(openWebPage("completion",extra));
	}
		
	public void call_create_user_scene()
	{
		Application.LoadLevel("login-createuser");
	}
	
	public void call_lost_password_scene()
	{
		Application.LoadLevel("login-forgotpw");
	}
	
	public void call_login_scene()
	{
		Application.LoadLevel("login");
	}

	public void call_settings_scene()
	{
		Application.LoadLevel("settings");
	}

	public void newUser()
	{
		
		errText=string.Empty;

		bool validEMail=email.text.Contains("@") && email.text.Contains(".") && email.text.Length>4;

		if(validEMail==false)
		{
			errText="Invalid email entered.";
			return;
		}

		if(username.text.Length<3)
		{
			errText="Username is too short.";
			return;
		}

		// Usernames are lowercased here and in loginUser, so sign-in ignores case.
		ParseUser user= new ParseUser()
		{
			Username=username.text.ToLower(),
			Password=password.text,
			Email=email.text
		};

		user["multiColorCandles"]=false;

		Debug.Log("Creating "+username.text.ToLower()+" "+email.text);
		
		// The continuation touches no Unity objects; it only sets fields that Update acts on in a
		// later frame.
		user.SignUpAsync().ContinueWith(t => {
			
			
			if(t.IsFaulted || t.IsCanceled)
			{
				
				errText="Error creating user. . . ";
			}else{
				
				successful=true;
			}
		});
	}

	public void loginUser()
	{
		errText=string.Empty;

		ParseUser.LogInAsync(username.text.ToLower(),password.text).ContinueWith(t => {
			
			
			if(t.IsFaulted || t.IsCanceled)
			{
				
				errText="Error logging in user . . . ";
			}else{
				
				successful=true;
			}
		});
	}

	public void resetPassword()
	{
		errText=string.Empty;

		ParseUser.RequestPasswordResetAsync(email.text).ContinueWith(t => {
			
			
			if(t.IsFaulted || t.IsCanceled)
			{
				
				errText="Error (email not found) . . .";
			}else{
				
				successful=true;
			}
		});
	}

	void Update()
	{
		if(successful)
		{
			Application.LoadLevel("mainmenu");
		}

		// error can be left unassigned, in which case messages are not shown.
		if(error!=null)
			error.text=errText;
	}

}

/*
 * Shows the app's one dialog over every screen: a message with yes and no (ShowSelectDialog) or with
 * submit alone (ShowSubmitDialog). A tap on a button hides the dialog and hands the callback true for
 * yes and submit, false for no.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DialogManager : SingletonMonoBehaviour<DialogManager>
{
	public GameObject panel;
	public Text message;
	public GameObject yesButton;
	public GameObject noButton;
	public GameObject submitButton;
	public Text yesLabel;
	public Text noLabel;
	public Text submitLabel;

	private Action<bool> callback;

	public void SetLabel(string yes, string no, string submit = "")
	{
		yesLabel.text = yes;
		noLabel.text = no;
		submitLabel.text = submit;
	}

	public void ShowSelectDialog(string mes, Action<bool> cb)
	{
		Show(mes, cb, true);
	}

	public void ShowSubmitDialog(string mes, Action<bool> cb)
	{
		Show(mes, cb, false);
	}

	private void Show(string mes, Action<bool> cb, bool select)
	{
		message.text = mes;
		callback = cb;
		yesButton.SetActive(select);
		noButton.SetActive(select);
		submitButton.SetActive(!select);
		panel.SetActive(true);
	}

	// ボタンを押したらダイアログを閉じてから結果を返す
	private void Close(bool result)
	{
		panel.SetActive(false);
		Action<bool> cb = callback;
		callback = null;
		if (cb != null)
		{
			cb(result);
		}
	}

	public void OnClick_YES()
	{
		Close(true);
	}

	public void OnClick_NO()
	{
		Close(false);
	}

	public void OnClick_SUBMIT()
	{
		Close(true);
	}
}

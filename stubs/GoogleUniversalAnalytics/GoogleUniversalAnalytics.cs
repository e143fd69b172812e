// Stands in for the Google Universal Analytics plug-in: builds each hit, appends it to the offline cache file in the save folder and logs one line; nothing is sent.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GoogleUniversalAnalytics
{
	public enum HitType { Screenview, Event, Exception }

	List<string> _hit;
	string _common, _cacheFile;
	bool _log;
	StreamWriter _writer;

	public bool analyticsDisabled { get; set; }

	public bool internetReachable { get { return Application.internetReachability != NetworkReachability.NotReachable; } }

	public void initialize(MonoBehaviour owner, string trackingId, string clientId, string appName, string appVersion, bool logToConsole, string offlineCacheFile)
	{
		_common = "v=1&tid=" + Esc(trackingId) + "&cid=" + Esc(clientId) + "&an=" + Esc(appName) + "&av=" + Esc(appVersion);
		_log = logToConsole;
		_cacheFile = offlineCacheFile;
	}

	public void beginHit(HitType type) { _hit = new List<string> { "t=" + type.ToString().ToLowerInvariant() }; }

	void Add(string key, string value) { if (_hit != null) _hit.Add(key + "=" + Esc(value)); }

	public void addScreenResolution(int width, int height) { Add("sr", width + "x" + height); }
	public void addViewportSize(int width, int height) { Add("vp", width + "x" + height); }
	public void addScreenName(string name) { Add("cd", name); }
	public void addEventCategory(string category) { Add("ec", category); }
	public void addEventAction(string action) { Add("ea", action); }
	public void addEventLabel(string label) { Add("el", label); }
	public void addEventValue(int value) { Add("ev", value.ToString()); }
	public void addNonInteractionHit() { Add("ni", "1"); }

	public void cancelHit() { _hit = null; }

	public void sendHit()
	{
		if (_hit == null) return;
		var hit = _common + "&" + string.Join("&", _hit);
		_hit = null;
		if (analyticsDisabled) return;
		if (_writer == null && _cacheFile != null) _writer = new StreamWriter(_cacheFile, true) { AutoFlush = true };
		if (_writer != null) _writer.WriteLine(hit);
		if (_log) Debug.Log("[Analytics] " + hit);
	}

	public void sendAppScreenHit(string screenName)
	{
		beginHit(HitType.Screenview);
		addScreenName(screenName);
		sendHit();
	}

	// A negative value leaves the value off.
	public void sendEventHit(string category, string action, string label, int value)
	{
		beginHit(HitType.Event);
		addEventCategory(category);
		addEventAction(action);
		if (!string.IsNullOrEmpty(label)) addEventLabel(label);
		if (value >= 0) addEventValue(value);
		sendHit();
	}

	public void sendExceptionHit(string description, bool isFatal)
	{
		beginHit(HitType.Exception);
		Add("exd", description);
		Add("exf", isFatal ? "1" : "0");
		sendHit();
	}

	public void closeOfflineCacheFile()
	{
		_writer?.Dispose();
		_writer = null;
	}

	static string Esc(string s) { return Uri.EscapeDataString(s ?? ""); }
}

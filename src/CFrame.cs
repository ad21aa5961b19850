/*
 * Holds one frame's name, URL, header, post data, an opaque object and a completed flag. The
 * constructor sets all six, and the setters can replace them one at a time. Each setter holds the
 * instance's monitor around its single assignment, while the getters read fields without taking
 * it.
 */
using System;
using System.Threading;

public class CFrame : IDisposable
{
	private string name;

	private string url;

	private string header;

	private string postData;

	private object pDisp;

	/// <summary>
	/// Starts from the constructor argument. SetFrameCompleted can only set it to true, and no
	/// member here sets it back to false.
	/// </summary>
	private bool frameCompleted;

	public CFrame(string aName, string aUrl, string aHeader, string aPostData, object inpDisp, bool IsCompleted)
	{
		name = aName;
		url = aUrl;
		header = aHeader;
		postData = aPostData;
		pDisp = inpDisp;
		frameCompleted = IsCompleted;
	}

	private void Cleanup()
	{
	}

	public string GetFrameName()
	{
		return name;
	}

	public string GetFrameUrl()
	{
		return url;
	}

	public string GetFrameHeader()
	{
		return header;
	}

	public string GetFramePostData()
	{
		return postData;
	}

	public object GetFramepDisp()
	{
		return pDisp;
	}

	public bool GetCompletedStatus()
	{
		return frameCompleted;
	}

	public void SetFrameName(string aName)
	{
		Monitor.Enter(this);
		name = aName;
		Monitor.Exit(this);
	}

	public void SetFrameUrl(string aUrl)
	{
		Monitor.Enter(this);
		url = aUrl;
		Monitor.Exit(this);
	}

	public void SetFrameHeader(string aHeader)
	{
		Monitor.Enter(this);
		header = aHeader;
		Monitor.Exit(this);
	}

	public void SetFramePostData(string aPostData)
	{
		Monitor.Enter(this);
		postData = aPostData;
		Monitor.Exit(this);
	}

	public void SetFrameDisp(object indisp)
	{
		Monitor.Enter(this);
		pDisp = indisp;
		Monitor.Exit(this);
	}

	public void SetFrameCompleted()
	{
		Monitor.Enter(this);
		frameCompleted = true;
		Monitor.Exit(this);
	}

	/// <summary>
	/// There are no resources to release, so disposing leaves every field as it was.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}

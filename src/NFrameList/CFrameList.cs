/*
 * Keeps an ordered list of CFrame records. AddFrame inserts a new frame or replaces the one with
 * the same name, and the indexed getters read single fields back. Each operation catches
 * exceptions and reports failure as -1 for numeric results or the string "-1" for lookups.
 * Replacing an entry builds a new CFrame, so its completed flag starts false again. After Dispose
 * the list is null, so Count returns -1 and the other indexed calls fall into their failure paths.
 */
namespace NFrameList;

using System;
using System.Collections;

public class CFrameList : IDisposable
{
    private bool disposed;

    private ArrayList frameList;

    public CFrameList()
    {
        disposed = false;
        frameList = new ArrayList();
    }

    private void ReleaseFrames()
    {
        if (!disposed)
        {
            frameList.Clear();
            frameList = null;
            disposed = true;
        }

        GC.SuppressFinalize(this);
    }

    public short Count()
    {
        try
        {
            // The count is cast to short. A null list after Dispose throws here, and the method
            // returns -1.
            return (short)frameList.Count;
        }
        catch (Exception)
        {
            return -1;
        }
    }

    public short AddFrame(string aFrameName, string aFrameUrl, string aPostData, string aHeader)
    {
        try
        {
            if (Count() > 0)
            {
                // Names are compared with CompareTo, so the first entry whose name compares equal
                // is replaced in place and nothing is appended; for example adding "main" to
                // ["top", "main"] replaces index 1.
                for (int i = 0; i < Count(); i++)
                {
                    if ((frameList[i] as CFrame).GetFrameName().CompareTo(aFrameName) == 0)
                    {
                        UpdateFrame((short)i, aFrameName, aFrameUrl, aPostData, aHeader, null);
                        return 0;
                    }
                }

                // CFrame takes the header before the post data, hence the swapped argument order.
                frameList.Add(new CFrame(aFrameName, aFrameUrl, aHeader, aPostData, null, false));
                return 0;
            }
            else
            {
                frameList.Add(new CFrame(aFrameName, aFrameUrl, aHeader, aPostData, null, false));
                return 0;
            }
        }
        catch (Exception)
        {
            return -1;
        }
    }

    public short UpdateFrame(short aIndex, string aFrameName, string aFrameUrl, string aPostData, string aHeader,
        object inpDisp)
    {
        try
        {
            // The new frame gets inpDisp and a completed flag of false, whatever the old entry
            // held. An index out of range throws, and the method returns -1.
            frameList[aIndex] = new CFrame(aFrameName, aFrameUrl, aHeader, aPostData, inpDisp, false);
            return 0;
        }
        catch (Exception)
        {
            return -1;
        }
    }

    public short ClearList()
    {
        try
        {
            frameList.Clear();
            return 0;
        }
        catch (Exception)
        {
            return -1;
        }
    }

    public string GetFrameName(int aIndex)
    {
        try
        {
            return (frameList[aIndex] as CFrame).GetFrameName();
        }
        catch (Exception)
        {
            return "-1";
        }
    }

    public string GetFrameURL(int aIndex)
    {
        try
        {
            return (frameList[aIndex] as CFrame).GetFrameUrl();
        }
        catch (Exception)
        {
            return "-1";
        }
    }

    public string GetFrameHeader(int aIndex)
    {
        try
        {
            return (frameList[aIndex] as CFrame).GetFrameHeader();
        }
        catch (Exception)
        {
            return "-1";
        }
    }

    public string GetFramePostData(int aIndex)
    {
        try
        {
            return (frameList[aIndex] as CFrame).GetFramePostData();
        }
        catch (Exception)
        {
            return "-1";
        }
    }

    public object GetFramepDisp(int aIndex)
    {
        try
        {
            return (frameList[aIndex] as CFrame).GetFramepDisp();
        }
        catch (Exception)
        {
            // On failure the string "-1" is returned as the object. A frame stored through
            // AddFrame has a null disp.
            return "-1";
        }
    }

    public ArrayList GetArrayList()
    {
        return frameList;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            ReleaseFrames();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

/*
 * Collects command strings, either prebuilt or joined as "command=parameter", in an ArrayList that
 * is handed out by reference. Dispose clears the list and sets it to null. After that, the
 * one-argument AddCommand throws while the two-argument one does nothing.
 */
namespace NCommandList;

using System;
using System.Collections;

public class CCommandList : IDisposable
{
    private bool disposed;

    private ArrayList commandList;

    public CCommandList()
    {
        commandList = new ArrayList();
        disposed = false;
    }

    private void ReleaseCommands()
    {
        if (!disposed)
        {
            commandList.Clear();
            commandList = null;
            disposed = true;
        }

        GC.SuppressFinalize(this);
    }

    public void AddCommand(string aCommandWithParameter)
    {
        commandList.Add(aCommandWithParameter);
    }

    public void AddCommand(string aCommand, string aParameter)
    {
        // A null parameter concatenates as empty, so AddCommand("Open", null) stores "Open=".
        string value = aCommand + "=" + aParameter;
        commandList?.Add(value);
    }

    public void AddCommandList(ArrayList aArrayList)
    {
        // Adopts the caller's list object itself, so later changes on either side are shared. A
        // null argument leaves this instance with no list.
        commandList = aArrayList;
    }

    public ArrayList GetCommandList()
    {
        return commandList;
    }

    public int ClearList()
    {
        int result;
        try
        {
            commandList.Clear();
            result = 0;
        }
        catch (Exception)
        {
            result = -1;
        }

        return result;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            ReleaseCommands();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

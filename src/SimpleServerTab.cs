/*
 * Holds server settings and the preset list prepared by Init, plus an IP and port, for building a
 * SimpleServerTabResult. DoServerTab draws only a notice that servers need a standalone build, so
 * it never calls the result callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class SimpleServerTab
{
    public class SimpleServerTabResult
    {
        public enum ServerAction { CreateLANServer, StopServer }
        public SimpleServerTabResult.ServerAction Action;
        public ServerCreatorArguments Arguments;
        public int Port;
        public bool DebugMigration;
        public bool Join;
    }
    int port = 7777;

    ServerCreatorArguments playerSettings;
    private string myIP;
    bool debugMigration;
    int presetIndex;
    bool websockets = false;
    List<ModPreset> allPresets;

    public void Init()
    {
        // The settings object is created fresh on each Init with the protocol set to "MULTI".
        playerSettings = new ServerCreatorArguments();
        playerSettings.Protocol = "MULTI";
        allPresets = ModPresetManager.ListPresets();
    }

    /// <summary>
    /// Stores the address for display.
    /// </summary>
    public void SetMyIP(string ip)
    {
        myIP = ip;
    }

    public void DoServerTab(UnityAction<SimpleServerTabResult> result)
    {
        GUILayout.Label("Server only available on standalone builds");
    }

    /// <summary>
    /// Unity's TextEditor can select all of its text and copy it, which places the string on the
    /// system clipboard.
    /// </summary>
    void copyToClipboard(string text)
    {
        TextEditor te = new TextEditor();
        te.text = text;
        te.SelectAll();
        te.Copy();
    }
    
}

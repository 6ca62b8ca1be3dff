/*
 * Bundles the title, description, version, camera position, map id, player log and a screenshot
 * into a report, saves it as JSON in a Reports folder, and returns the report together with its
 * path.
 */
using System;
using System.IO;
using Garrato;
using Sirenix.Serialization;
using UnityEngine;

public class BugReporter
{
    [System.Serializable]
    public class BugReport
    {
        public string title;
        public string description;
        public Vector3 cameraPosition;
        public string cameraMapId;
        public string version;
        public string logDump;
        public Texture2D imageData;
    }

    public static (BugReport report, string filePath) SaveReportFile(string title, string description)
    {
        BugReport bugReport = new BugReport();
        bugReport.title = title;
        bugReport.version = Application.version;
        bugReport.description = description;
        bugReport.cameraPosition = CameraManager.CurrentCamera.transform.position;
        bugReport.cameraMapId = WorldManager.instance.currentMap.id;
        string logPath = Application.persistentDataPath + "/player.log";
        // When there is no log file, logDump stays null.
        if (File.Exists(logPath))
        {
            bugReport.logDump = File.ReadAllText(logPath);
        }

        bugReport.imageData = ScreenCapture.CaptureScreenshotAsTexture();
        byte[] bytes = SerializationUtility.SerializeValue(bugReport, DataFormat.JSON);
        string directory = Application.persistentDataPath + "/Reports/";
        // Has no effect when the folder already exists.
        Directory.CreateDirectory(directory);
        // The GUID keeps every report name unique, and the file gets no extension.
        string filePath = directory + "report_" + Guid.NewGuid();
        File.WriteAllBytes(filePath, bytes);
        return (bugReport, filePath);
    }
}

/*
 * Shows TestingData records in two scroll views. The left view lists .dat files read from
 * Assets/Resources/TestData with Delete buttons. The right view lists records fetched through
 * ParseClass with Download buttons. Both views deserialize JSON with one shared fsSerializer and
 * stack cells top-down by the prefab's height. Saving or deleting a file rebuilds the left view
 * from disk, so after those calls persistantDatas matches the folder. Start launches the download
 * coroutine and then reads the disk.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using FullSerializer;

public class TestingDataDownloader : MonoBehaviour
{
    private static TestingDataDownloader _instance;

    public GameObject scrollCellPrefab;
    public RectTransform scrollViewRightContentTrans;
    public RectTransform scrollViewLeftContentTrans;

    private readonly fsSerializer _serializer = new fsSerializer();
    private List<TestingData> downloadedDatas = new List<TestingData>();
    private List<TestingData> persistantDatas = new List<TestingData>();

    /// <summary>
    /// Finds the scene's component on first use and caches it; returns null if the scene has none.
    /// </summary>
    public static TestingDataDownloader Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<TestingDataDownloader>();
            }
            return _instance;
        }
    }

    void Start ()
    {
        StartCoroutine(DownloadData());
        CheckDiskData();
    }

    /// <summary>
    /// Rebuilds the left view from scratch by clearing the records and old cells, then adding one
    /// cell per file in GetFiles order.
    /// </summary>
    private void CheckDiskData ()
    {
        DirectoryInfo dir = new DirectoryInfo("Assets/Resources/TestData/");
        FileInfo[] info = dir.GetFiles("*.dat");
        persistantDatas.Clear();
        
        foreach (Transform child in scrollViewLeftContentTrans)
        {
            GameObject.Destroy(child.gameObject);
        }

        float height = scrollCellPrefab.GetComponent<RectTransform>().rect.height;
        RectTransform contentRect = scrollViewLeftContentTrans.GetComponent<RectTransform>();
        int count = 0;

        foreach (FileInfo fileInfo in info)
        {
            string levelDataStr = File.ReadAllText(fileInfo.FullName);
            fsData data = fsJsonParser.Parse(levelDataStr);
            object deserialized = null;
            // AssertSuccessWithoutWarnings raises a failed or warned parse as an exception rather
            // than skipping the file.
            _serializer.TryDeserialize(data, typeof(TestingData), ref deserialized).AssertSuccessWithoutWarnings();
            TestingData testingData = (TestingData)deserialized;
            persistantDatas.Add(testingData);

            GameObject go = GameObject.Instantiate(scrollCellPrefab);
            go.SetActive(true);
            go.transform.SetParent(scrollViewLeftContentTrans);
            ScrollCell cell = go.GetComponent<ScrollCell>();
            cell.action = ScrollCell.ActionType.Delete;
            cell.buttonText.text = "Delete";
            cell.SetTestingData(testingData);
            // The cell keeps the full path so it can later be passed back to DeleteFile.
            cell.fileName = fileInfo.FullName;
            // Cells stack downward: with a 40-unit cell, the third file (count 2) sits at y = -80.
            go.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -height * count);
            ++count;
        }

        // The content height spans every cell, e.g. three files at 40 units give 120, so the
        // scroll range fits the list.
        contentRect.sizeDelta = new Vector2(contentRect.rect.width, height * persistantDatas.Count);
    }

    public void DeleteFile (string fileName)
    {
        File.Delete(fileName);
        CheckDiskData();
    }

    public void SaveTestingDataToDisk (TestingData testingData)
    {
        fsData levelData;
        fsResult result = _serializer.TrySerialize(typeof(TestingData), testingData, out levelData);
        result.AssertSuccessWithoutWarnings();
        string json = fsJsonPrinter.CompressedJson(levelData);
        // The GUID suffix keeps repeated saves for the same playerId from overwriting one another.
        string filePath = Path.GetFullPath(".") + "/Assets/Resources/TestData/";
        filePath += testingData.playerId + "_" + System.Guid.NewGuid().ToString() + ".dat";
        File.WriteAllText(filePath, json);
        CheckDiskData();
    }

    IEnumerator DownloadData ()
    {
        Debug.Log("[DownloadData]");
        ParseClass testClass = new ParseClass("/classes/Testing");
        ParseInstanceCollection pc = testClass.List();
		// Polls once per frame until the list request finishes.
		while (!pc.isDone)
        {
			yield return null;
		}
		// On error nothing is cleared, so the right view keeps whatever it showed before.
		if (pc.error == null)
        {
            float height = scrollCellPrefab.GetComponent<RectTransform>().rect.height;
            downloadedDatas.Clear();
            RectTransform contentRect = scrollViewRightContentTrans.GetComponent<RectTransform>();
            
			for (int i = 0; i < pc.items.Length; i++)
            {   
				ParseInstance pi = pc.items[i];
                string levelDataStr = pi.Get<string>("Data");
                fsData data = fsJsonParser.Parse(levelDataStr);
                object deserialized = null;
                _serializer.TryDeserialize(data, typeof(TestingData), ref deserialized).AssertSuccessWithoutWarnings();
                TestingData testingData = (TestingData)deserialized;
                // The tag comes from the fetched record's own field and replaces whatever the JSON
                // payload set.
                testingData.tag = pi.Get<string>("Tag");
                downloadedDatas.Add(testingData);

                GameObject go = GameObject.Instantiate(scrollCellPrefab);
                go.SetActive(true);
                go.transform.SetParent(scrollViewRightContentTrans);
                ScrollCell cell = go.GetComponent<ScrollCell>();
                cell.action = ScrollCell.ActionType.Download;
                cell.buttonText.text = "Download";
                cell.SetTestingData(testingData);
                // Index i places cells the same way count does in the left view.
                go.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -height * i);
			}

            contentRect.sizeDelta = new Vector2(contentRect.rect.width, height * downloadedDatas.Count);
        }
    }

    void Update()
    {
        
    }
}

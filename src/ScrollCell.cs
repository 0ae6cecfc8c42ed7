/*
 * Shows one recording in a list row and, when its button is pressed, saves that recording to disk
 * or deletes a file by name through the shared downloader, depending on the row's action.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolling cell UI
/// </summary>
public class ScrollCell : MonoBehaviour
{
    public enum ActionType
    {
        Download,
        Delete,
    }

    public Text playerIdField;
    public Text verionField;
    public Text dateTimeField;
    public Text lengthField;

    public Text buttonText;
    public string fileName;
    public ActionType action;

    private TestingData testingData;

    public void OnDownloadButtonClick()
    {
        // Download sends the stored testingData, which stays null until SetTestingData runs, while
        // Delete uses only fileName.
        if (action == ActionType.Download) {
            TestingDataDownloader.Instance.SaveTestingDataToDisk(testingData);
        }
        else if (action == ActionType.Delete) {
            TestingDataDownloader.Instance.DeleteFile(fileName);
        }
    }

    public void SetTestingData(TestingData testingData)
    {
        this.testingData = testingData;

        playerIdField.text = testingData.playerId;
        verionField.text = testingData.version;
        dateTimeField.text = testingData.playAtDateTime;
        lengthField.text = testingData.tag;
    }
}

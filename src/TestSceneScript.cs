/*
 * Test scene helper: it sets BundleManager.ShowLoading false on start, and ToMenu stores fixed
 * results (3 best stars, earning 1000) before loading the "menu" scene.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TestSceneScript : MonoBehaviour {
    public GameObject prefab;

    void Start () {
        if (BundleManager.Instance != null)
        {
            BundleManager.Instance.ShowLoading = false;
        }
    }

    public void ToMenu()
    {
        if (BundleManager.Instance != null)
        {
            BundleManager.Instance.SaveBestStars(3);
            BundleManager.Instance.CurrentEarning = 1000;
            BundleManager.Instance.ShowLoading = true;
            BundleManager.Instance.LoadBuiltInScene("menu");
        }
    }

    public void TestSound()
    {
    }
}

/*
 * Runs a store menu page that grants coins either for watching a rewarded ad or for logging in
 * with Facebook. Each time the page's children become visible, it reads the reward amount from
 * BundleManager settings (with 500 as the default argument) and shows or hides the remove-ads and
 * Facebook buttons. While enabled, it also follows ad-state changes.
 */
using UnityEngine;
using TMPro;
using Facebook.Unity;
using Fabric.Answers;

public class StoreController : MenuPage
{
    public TextMeshProUGUI rewardTxt;

    public GameObject logFB;
    public GameObject removeAds;
    public GameObject rewarded;

    public MainMenu menu;

    int reward = 0;

    public override void Show()
    {
        base.Show();
    }

    protected override void ChangeChildrenVisibility(bool state)
    {
        base.ChangeChildrenVisibility(state);

        if (state)
        {
            // The amount is cached in reward, so the ad callback grants exactly the number that
            // was displayed.
            rewardTxt.text = (reward = BundleManager.GetSetting("reward", 500)).ToString();

            removeAds.SetActive(BundleManager.Instance.IsAdsEnabled);
            logFB.SetActive(!UserController.Instance.IsLoggedIn);
        }
    }

    private void OnEnable()
    {
        // The handler is attached in OnEnable and detached in OnDisable, so it only runs while
        // this object is enabled.
        BundleManager.Instance.AdsEnabledChanged += AdsEnabledChanged;
    }

    private void OnDisable()
    {
        BundleManager.Instance.AdsEnabledChanged -= AdsEnabledChanged;
    }

    void AdsEnabledChanged()
    {
        removeAds.SetActive(BundleManager.Instance.IsAdsEnabled);
    }

    public void GetForReworded()
    {
        BundleManager.Instance.toast.SetPosition(rewarded.GetComponent<RectTransform>());
        BundleManager.Instance.ShowAdRewarded((success) =>
        {
            if (success)
            {
                Answers.LogCustom("ShowRewardedForCoins", null);
                UserController.Instance.Coins += reward;
            }

            SoundManager.Instance.PlayBGSound(0, 0.3f);
        }, string.Empty);
    }

    public void GetForFacebook(int amount)
    {
        if (!UserController.Instance.IsLoggedIn)
        {
            UserController.Instance.LogInFB((result) =>
            {
                if (!result.Cancelled && result.Error == null && UserController.Instance.IsLoggedIn)
                {
                    Answers.LogLogin("facebook", true, null);
                    UserController.Instance.Coins += amount;

                    StartCoroutine(UserController.Instance.GetFBSettings());
                }

                // This runs after every login attempt, so a cancelled or failed login leaves the
                // login button visible.
                logFB.SetActive(!UserController.Instance.IsLoggedIn);
            });
        }
        else
        {
            StartCoroutine(UserController.Instance.GetFBSettings());
        }
    }
}

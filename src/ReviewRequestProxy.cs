/*
 * Opens a review link, taking it from a remote setting when one exists and otherwise from the
 * app's store page.
 */
using UnityEngine;

public static class ReviewRequestProxy {

    private static string _rsUrlKey;

    private static void _RequestReview() {
    }

    public static void OpenReview() {
        string review = string.Empty;
        // url for user review
        if (RemoteSettings.HasKey(_rsUrlKey)) {
            string type = RemoteSettings.GetString(_rsUrlKey);
            // The value "appPage" means the store page; any other value is opened as a URL itself.
            review = type == "appPage" ? MgCommonUtils.GetAppStoreUriWithoutRef(AppSettings.instance.appInfo.appId) : type;
        } else {
            review = MgCommonUtils.GetAppStoreUriWithoutRef(AppSettings.instance.appInfo.appId);
            review += "&reviewId=0";
        }

        Application.OpenURL(review);
    }
}

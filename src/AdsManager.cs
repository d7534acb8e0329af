/*
 * Shows a rewarded video from the Unity Ads zone named in ShowVideo and reports the outcome to the
 * caller through an adsCallback with an AdsStatus value. When no ad is ready, the callback fires
 * at once with Error.
 */
using UnityEngine.Advertisements; 
using UnityEngine;

public class AdsManager : MonoBehaviour{

        public static bool ShowVideo(adsCallback _callback)
        {
                if (Advertisement.IsReady ("rewardedVideoZone")) {
                        Advertisement.Show ("rewardedVideoZone", new ShowOptions {

                                resultCallback = result => {
                                        if (result == ShowResult.Finished) {
                                                _callback (AdsStatus.ShowedVideo);
                                        } else if (result == ShowResult.Skipped) {
                                                _callback (AdsStatus.Skipped);
                                        } else if (result == ShowResult.Failed) {
                                                _callback (AdsStatus.Error);	
                                        }

                                }
                        }
                        );
                } else {
                        _callback (AdsStatus.Error);
                }
                // Both paths return true, so callers learn the outcome only from the callback,
                // which may run later.
                return true;


        }

        }

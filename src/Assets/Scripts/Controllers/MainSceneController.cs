/*
 * Sets up the main scene: only on the launching pass it wakes the launch machinery in Awake, then
 * Start clears that flag, parents info messages under the scene transform and listens for
 * reachability changes.
 */
using UnityEngine;
using CoreManagers;

public class MainSceneController : BaseClasses.BaseSceneController
{
    public Transform mainSceneTransform;

    void Awake()
    {
        base.Awake();

        if (ApplicationManager.instance.isLaunching){
            UnityThreadHelper.EnsureHelper();

            LaunchManager.instance.WakeUp();
        }
    }

    void Start()
    {
        base.Start();

        // Cleared here, after Awake has read it, so later loads of this scene skip the launch
        // setup.
        ApplicationManager.instance.isLaunching = false;

        InfoMessageManager.instance.parent = this.mainSceneTransform;

        SubscribeToNotificationWithSelector(SPConstants.NotificationType.ReachibilityChanged, ReachabilityChanged);
    }
}

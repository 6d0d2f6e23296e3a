using UnityEngine;
using BaseClasses;

public class BaseDialogContent : Singleton<BaseDialogContent>{
    /// <summary>
    /// Carries any payload a dialog hands on. The receiver casts it back.
    /// </summary>
    internal object data; //put data and it will be easily sent Data here

    /// <summary>
    /// Instances come from the scene or the instance getter, not from new.
    /// </summary>
    private BaseDialogContent ()
    {
    }
}

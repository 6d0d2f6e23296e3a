namespace UnityEngine { public class WWW : CustomYieldInstruction { public bool isDone; public override bool keepWaiting { get { return !isDone; } } } }

using UnityEngine;

/// <summary>
/// Game process for this mode; all behaviour comes from UIGameProcess.
/// </summary>
public sealed class UIChanLeProcess : UIGameProcess
{
}

// Stand-in for the AppsFlyer SDK start-up component (AppsFlyer analytics for Unity): added to start tracking; nothing is tracked here.
using UnityEngine;

public class AppsFlyerInit : MonoBehaviour
{
}

/*
 * Desktop device source view, using the base view's behaviour and layout unchanged.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Device
{
	public class DeviceSourceViewDesktop : DeviceSourceViewBase
	{
	}
}

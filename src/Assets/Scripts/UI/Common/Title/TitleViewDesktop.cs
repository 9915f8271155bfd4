/*
 * Desktop title bar that uses TitleViewBase unchanged.
 */
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Common.Title {
    public class TitleViewDesktop : TitleViewBase {
    }
}

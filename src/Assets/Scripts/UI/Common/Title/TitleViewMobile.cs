/*
 * Mobile title bar that uses TitleViewBase unchanged.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Common.Title {

    public class TitleViewMobile : TitleViewBase {
       
    }
}

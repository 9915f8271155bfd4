/*
 * Identifies CycleOps products from a PnP ID and classifies them. The vendor must come from the
 * USB Implementers Forum source with vendor ID 0x22BB. The product ID becomes a ProductType only
 * when it is a defined enum value, otherwise Unknown is returned. Three product types count as
 * trainers.
 */
using System;
using Sydenor.Backend.Device.Ble.DeviceInformation;

namespace Sydenor.Backend.Device.Ble.CycleOps
{
    public static class CycleOpsProductTypeHelper
    {
        public static bool IsTrainer(ProductType type)
        {
            // Unknown and every other product type return false.
            return type is ProductType.PowerBeam or ProductType.Phantom or ProductType.DirectDriveTrainer;
        }

        public static bool IsCycleOpsProduct(PnPId pnp)
        {
            // Both the source and the ID must match, so the same number under another vendor ID
            // source is rejected.
            return pnp.VendorIdSource == VendorIdSource.UsbImplementersForum 
                   && pnp.VendorId == 0x22BB;
        }

        public static ProductType CreateFromProductPnpId(PnPId pnp)
        {
            // A non-CycleOps vendor, or a product ID that is not a defined enum value, yields
            // Unknown instead of an out-of-range enum.
            return IsCycleOpsProduct(pnp) 
                   && Enum.IsDefined(typeof(ProductType), (int)pnp.ProductId) 
                ? (ProductType)pnp.ProductId
                : ProductType.Unknown;
        }
    }
}

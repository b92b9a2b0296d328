/*
 * Callbacks a page invokes to report user actions: navigation requests, search input, camera
 * barcode results, book confirmation or cancellation, and torch toggling.
 */
using Utils;

namespace CalroVio.NewPages
{
    interface IHomePageListener
    {
        void OpenCart();
        void OpenProfile();
        void OnTextChanged(string value);
        void OnSearch(string value);
        void OnBarcodeScanned(Widgets.Camera.FrameResult value);
        void OnBookConfirmed(ISBN value);
        void OnBookConfirmationCancelled();
        void OnTorchChanged(bool value);
        void OpenSettings();
    }
}

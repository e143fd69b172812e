/*
 * Receives confirm, back, device-change and selection-change callbacks, each given the sending
 * UIInputController.
 */
using UnityEngine;

namespace Causality.IO
{
    public interface IUIEventReceiver
    {
        void OnConfirm(UIInputController sender);

        void OnDeviceChanged(UIInputController sender);

        void OnBack(UIInputController sender);

        void OnSelectionChanged(UIInputController sender, SelectDirection direction);
    }
}

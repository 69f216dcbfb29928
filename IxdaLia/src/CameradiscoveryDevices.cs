/*
 * Defines camera error and model codes, plus two unsafe callback types that receive native
 * replies.
 */
namespace IxdaLia {
    public enum CameraError {
        ConnectionNoError,
        ConnectionFailed,
        CameraNotFound,
        CameraLocked,
        CameraUnknown
    }

    public enum CameraModel {
        MODEL_UNKNOWN,
        MODEL_A320G,
        MODEL_A320S,
        MODEL_Ax8,
        MODEL_GCAM,
    };
    /// <summary>
    /// Handlers take raw pointers, so implementing them requires unsafe code.
    /// </summary>
    public unsafe delegate void NativeHandlerBonjourDeviceReply(BonjourDevice* pInfo);
    public unsafe delegate void NativeHandlerBonjourResolveReply(NativeDeviceInfo* pInfo);
}

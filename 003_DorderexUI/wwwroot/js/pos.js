// POS page helpers: scan field focus (stPos), camera scanning with ZXing (stCameraScanner).
(function () {
    if (window.stPos) return;
    var kiosk = {}, reader = null;

    function keepsFocus(a) {
        return a && (a.isContentEditable || /^(INPUT|TEXTAREA|SELECT)$/.test(a.tagName));
    }

    window.stPos = {
        ready: function () { return true; },
        getUserAgent: function () { return navigator.userAgent || ""; },
        focusScan: function (id) {
            var el = document.getElementById(id);
            if (!el || el.disabled || keepsFocus(document.activeElement)) return;
            el.focus({ preventScroll: true });
            try { el.select(); } catch (e) { }
        },
        // Once per id: after a click that leaves focus on the page or a button, the scan field gets it back,
        // unless a modal is open.
        installKioskRefocus: function (id) {
            if (kiosk[id]) return;
            kiosk[id] = true;
            document.addEventListener("click", function () {
                setTimeout(function () {
                    if (keepsFocus(document.activeElement)) return;
                    if (document.querySelector(".st-modal, .st-overlay, .modal.show")) return;
                    var el = document.getElementById(id);
                    if (el && !el.disabled) el.focus({ preventScroll: true });
                }, 0);
            });
        }
    };

    function stopCamera() {
        if (reader) { try { reader.reset(); } catch (e) { } reader = null; }
    }

    // The video element is rendered by Blazor just before the call, so wait briefly for it.
    function waitFor(id) {
        return new Promise(function (resolve, reject) {
            var tries = 0;
            (function look() {
                var el = document.getElementById(id);
                if (el) resolve(el);
                else if (++tries > 120) reject(new Error("Camera preview was not found."));
                else requestAnimationFrame(look);
            })();
        });
    }

    // Continuous decode into the video; onText gets the first result, then the camera stops.
    function startCamera(videoId, onText) {
        stopCamera();
        if (!window.ZXing) return Promise.reject(new Error("Barcode library is not loaded."));
        if (!navigator.mediaDevices) return Promise.reject(new Error("Camera is not available in this browser."));
        var r = reader = new ZXing.BrowserMultiFormatReader();
        return waitFor(videoId).then(function (video) {
            return r.decodeFromVideoDevice(undefined, video, function (result) {
                if (r !== reader) { try { r.reset(); } catch (e) { } return; }
                if (!result) return;
                stopCamera();
                onText(result.getText());
            });
        });
    }

    window.stCameraScanner = {
        start: function (ref) {
            return startCamera("stCameraVideo", function (text) {
                ref.invokeMethodAsync("OnCameraScan", text).catch(function () { });
            });
        },
        stop: stopCamera
    };
})();

// window.dorderexProductBarcodeScanner.scan(): opens a camera overlay, resolves with the decoded text, or null on cancel.
// Re-runnable: the pages may load this file again on demand.
(function () {
    function scan() {
        return new Promise(function (resolve, reject) {
            if (!window.ZXing) { reject(new Error("Barcode library is not loaded.")); return; }
            if (!navigator.mediaDevices) { reject(new Error("Camera is not available in this browser.")); return; }
            var box = document.createElement("div");
            box.className = "dx-barcode-scan";
            box.setAttribute("role", "dialog");
            box.style.cssText = "position:fixed;inset:0;z-index:2100;display:flex;flex-direction:column;align-items:center;justify-content:center;gap:12px;padding:16px;background:rgba(0,0,0,.85)";
            box.innerHTML = '<video muted playsinline style="width:min(640px,100%);max-height:70vh;border-radius:12px;background:#000"></video>' +
                '<div style="color:#fff">Point your camera at a barcode.</div><button type="button" class="btn btn-light">Cancel</button>';
            document.body.appendChild(box);
            var reader = new ZXing.BrowserMultiFormatReader(), done = false;
            function onKey(e) { if (e.key === "Escape") finish(null); }
            function finish(text, err) {
                if (done) return;
                done = true;
                try { reader.reset(); } catch (e) { }
                document.removeEventListener("keydown", onKey);
                box.remove();
                if (err) reject(err); else resolve(text);
            }
            document.addEventListener("keydown", onKey);
            box.querySelector("button").onclick = function () { finish(null); };
            reader.decodeFromVideoDevice(undefined, box.querySelector("video"), function (result) {
                if (done) { try { reader.reset(); } catch (e) { } return; }
                if (result) finish(result.getText());
            }).catch(function (e) { finish(null, e); });
        });
    }
    window.dorderexProductBarcodeScanner = { scan: scan };
})();

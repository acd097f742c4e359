// Shared helpers: fullscreen toggle, public cart badge bridge, modal body lock, product photo capture.
(function () {
    var D = window.Dorderex = window.Dorderex || {};

    D.toggleFullscreen = function (el, focusSelector) {
        var d = document, p;
        if (d.fullscreenElement || d.webkitFullscreenElement) {
            p = (d.exitFullscreen || d.webkitExitFullscreen).call(d);
        } else {
            el = el || d.documentElement;
            var req = el.requestFullscreen || el.webkitRequestFullscreen;
            if (req) p = req.call(el);
        }
        return Promise.resolve(p).catch(function () { }).then(function () {
            var f = focusSelector && d.querySelector(focusSelector);
            if (f) f.focus();
        });
    };

    if (!window.DorderexPublicCart) {
        var refs = [];
        var drop = function (r) { var i = refs.indexOf(r); if (i >= 0) refs.splice(i, 1); };
        window.DorderexPublicCart = {
            register: function (ref) { if (ref && refs.indexOf(ref) < 0) refs.push(ref); },
            notify: function () {
                refs.slice().forEach(function (r) {
                    try { r.invokeMethodAsync("RefreshPublicCartCount").catch(function () { drop(r); }); } catch (e) { drop(r); }
                });
            },
            getCount: function (key) {
                try {
                    var items = JSON.parse(localStorage.getItem(key) || "[]");
                    return Array.isArray(items) ? items.reduce(function (n, i) { return n + (Number(i && i.Quantity) || 0); }, 0) : 0;
                } catch (e) { return 0; }
            }
        };
        window.addEventListener("storage", function (e) {
            if (e.key && e.key.indexOf("dorderex_public_cart_") === 0) window.DorderexPublicCart.notify();
        });
    }

    window.dorderexUi = window.dorderexUi || {};
    window.dorderexUi.setModalOpen = function (open) {
        document.body.classList.toggle("st-modal-open", !!open);
    };

    // Opens the camera (or file picker) and hands the photo to the hidden InputFile, whose change event Blazor reads.
    window.dorderexProductPhotoCapture = {
        startToInput: function (targetId) {
            var target = document.getElementById(targetId);
            if (!target) return;
            var captureInput = document.createElement("input");
            captureInput.type = "file";
            captureInput.accept = "image/*";
            captureInput.setAttribute("capture", "environment");
            captureInput.style.display = "none";
            captureInput.addEventListener("cancel", function () { captureInput.remove(); });
            captureInput.addEventListener("change", function () {
                var file = captureInput.files && captureInput.files[0];
                captureInput.remove();
                if (!file) return;
                var dt = new DataTransfer();
                dt.items.add(file);
                target.files = dt.files;
                target.dispatchEvent(new Event("change", { bubbles: true }));
            });
            document.body.appendChild(captureInput);
            captureInput.click();
        }
    };
})();

// Page helpers: scrolling, input selection, lookup camera photo.
(function () {
    function scrollToId(id, extra) {
        var el = document.getElementById(id);
        if (!el) return;
        var nav = document.querySelector(".st-navbar");
        var top = el.getBoundingClientRect().top + window.pageYOffset - (nav ? nav.offsetHeight : 0) - extra;
        window.scrollTo({ top: Math.max(0, top), behavior: "smooth" });
    }

    window.stScrollTop = function () { window.scrollTo({ top: 0, behavior: "smooth" }); };

    window.DorderexLocal = window.DorderexLocal || {};
    window.DorderexLocal.scrollToId = function (id) { scrollToId(id, 20); };

    window.dorderexSelectInput = function (el) {
        if (!el) return;
        el.focus();
        requestAnimationFrame(function () { try { el.select(); } catch (e) { } });
    };

    window.dorderexLookupPhoto = {
        // Returns { name, contentType, size, base64 } of a JPEG frame, at most 640px on its long side.
        capture: function (videoId) {
            var v = document.getElementById(videoId);
            if (!v || !v.videoWidth || !v.videoHeight) throw new Error("Camera is not ready yet.");
            var scale = Math.min(1, 640 / Math.max(v.videoWidth, v.videoHeight));
            var c = document.createElement("canvas");
            c.width = Math.max(1, Math.round(v.videoWidth * scale));
            c.height = Math.max(1, Math.round(v.videoHeight * scale));
            c.getContext("2d").drawImage(v, 0, 0, c.width, c.height);
            var base64 = c.toDataURL("image/jpeg", 0.68).split(",")[1] || "";
            return { name: "lookup-photo-" + Date.now() + ".jpg", contentType: "image/jpeg", size: Math.ceil(base64.length * 0.75), base64: base64 };
        },
        // Nothing here starts a camera, so there is nothing to release.
        stop: function () { }
    };
})();

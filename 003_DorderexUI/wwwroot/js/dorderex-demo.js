// Marketing demo page: WebAudio beeps and scrolling.
(function () {
    var Demo = window.DorderexDemo = window.DorderexDemo || {};
    var ctx = null;
    function context() {
        var AC = window.AudioContext || window.webkitAudioContext;
        if (!ctx && AC) ctx = new AC();
        if (ctx && ctx.state === "suspended") ctx.resume().catch(function () { });
        return ctx;
    }
    Demo.audio = {
        init: function () { try { context(); } catch (e) { } },
        beep: function (freq, ms, vol) {
            try {
                var c = context();
                if (!c) return;
                var o = c.createOscillator(), g = c.createGain(), t = c.currentTime;
                o.frequency.value = freq || 880;
                g.gain.setValueAtTime(vol || 0.05, t);
                g.gain.exponentialRampToValueAtTime(0.0001, t + (ms || 100) / 1000);
                o.connect(g); g.connect(c.destination);
                o.start(t); o.stop(t + (ms || 100) / 1000 + 0.02);
            } catch (e) { }
        }
    };
    Demo.scrollToId = function (id) {
        var el = document.getElementById(id);
        if (!el) return;
        var nav = document.querySelector(".st-navbar");
        var top = el.getBoundingClientRect().top + window.scrollY - (nav ? nav.offsetHeight : 0) - 18;
        window.scrollTo({ top: Math.max(0, top), behavior: "smooth" });
    };
})();

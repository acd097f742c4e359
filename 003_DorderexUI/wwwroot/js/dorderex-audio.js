// POS sounds (window.Dorderex.audio), synthesised with WebAudio. Loaded more than once, so it only defines once.
(function () {
    var D = window.Dorderex = window.Dorderex || {};
    if (D.audio) return;
    var ctx = null;
    function beep(freq, ms, vol) {
        try {
            var AC = window.AudioContext || window.webkitAudioContext;
            if (!AC) return;
            ctx = ctx || new AC();
            if (ctx.state === "suspended") ctx.resume().catch(function () { });
            var o = ctx.createOscillator(), g = ctx.createGain(), t = ctx.currentTime;
            o.frequency.value = freq;
            g.gain.setValueAtTime(vol, t);
            g.gain.exponentialRampToValueAtTime(0.0001, t + ms / 1000);
            o.connect(g); g.connect(ctx.destination);
            o.start(t); o.stop(t + ms / 1000 + 0.02);
        } catch (e) { }
    }
    D.audio = {
        success: function () { beep(1200, 90, 0.08); },
        error: function () { beep(220, 260, 0.1); },
        completeSale: function () { beep(880, 100, 0.08); setTimeout(function () { beep(1320, 160, 0.08); }, 120); }
    };
})();

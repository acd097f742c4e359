// Local licence heartbeat: POST /api/local/heartbeat 10 s after load, then every 15 minutes,
// for as long as the endpoint exists (a 404/405 answer stops it).
(function () {
    if (window.__dorderexHeartbeat) return;
    window.__dorderexHeartbeat = true;
    var url = "/api/local/heartbeat", every = 15 * 60 * 1000;
    function beat() {
        fetch(url, { method: "POST", credentials: "same-origin" })
            .then(function (r) { if (r.status !== 404 && r.status !== 405) setTimeout(beat, every); },
                  function () { setTimeout(beat, every); });
    }
    setTimeout(beat, 10000);
})();

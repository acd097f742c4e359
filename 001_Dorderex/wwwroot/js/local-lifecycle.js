// Local shell: marks the route root ready once the page has loaded. Self-starting, runs once.
(function () {
    if (window.__dorderexLocalLifecycle) return;
    window.__dorderexLocalLifecycle = true;
    function ready() {
        var root = document.getElementById("dorderex-local-route-root");
        if (root) root.classList.add("sx-route-ready");
    }
    if (document.readyState === "loading") document.addEventListener("DOMContentLoaded", ready);
    else ready();
})();

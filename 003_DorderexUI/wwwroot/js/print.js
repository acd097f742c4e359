// Label printing: writes a full HTML document (which prints itself on load) into a hidden iframe.
(function () {
    var L = window.DorderexLabels = window.DorderexLabels || {};
    L.printHtmlInIframe = function (html) {
        var iframe = document.createElement("iframe");
        iframe.setAttribute("aria-hidden", "true");
        iframe.style.cssText = "position:fixed;right:0;bottom:0;width:0;height:0;border:0;opacity:0";
        document.body.appendChild(iframe);
        var doc = iframe.contentWindow.document;
        doc.open();
        doc.write(html);
        doc.close();
        window.addEventListener("afterprint", function () { setTimeout(function () { iframe.remove(); }, 500); }, { once: true });
    };
})();

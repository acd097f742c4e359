// Client-side downloads from text or base64.
(function () {
    function saveBlob(blob, fileName) {
        var url = URL.createObjectURL(blob), a = document.createElement("a");
        a.href = url;
        a.download = fileName || "download";
        document.body.appendChild(a);
        a.click();
        a.remove();
        setTimeout(function () { URL.revokeObjectURL(url); }, 5000);
    }

    window.downloadFile = function (fileName, text, mime) {
        saveBlob(new Blob([text || ""], { type: mime || "text/csv;charset=utf-8" }), fileName);
    };

    window.dorderexDownloadTextFile = function (fileName, mime, text) {
        saveBlob(new Blob([text || ""], { type: mime || "text/plain;charset=utf-8" }), fileName);
    };

    window.stDownload = function (fileName, contentType, base64) {
        var bin = atob(base64 || ""), bytes = new Uint8Array(bin.length);
        for (var i = 0; i < bin.length; i++) bytes[i] = bin.charCodeAt(i);
        saveBlob(new Blob([bytes], { type: contentType || "application/octet-stream" }), fileName);
    };
})();

// Script of the DocIO HTML reports (HtmlPostProcessor.AddJSONDataAndJavaScript): each marker line below is
// replaced by the report's base64 images, one per fiber image. On load every image Image_<n> gets its picture;
// the check box OverlaysCheckbox_<n> shows or hides its overlay, ScratchViewCheckbox shows the scratch view.
var images = [
//images
];
var overlayImages = [
//overlayImages
];
var overlayData = [
//overlayData
];
var scratchViewImages = [
//scratchViewImages
];
//xmlDataIsland

function ImageSource(base64) {
    return (base64.indexOf("iVBOR") == 0 ? "data:image/png;base64," : "data:image/jpeg;base64,") + base64;
}

function SetImage(id, base64) {
    var img = document.getElementById(id);
    if (img && base64) {
        img.src = ImageSource(base64);
    }
}

function OnLoadTC() {
    for (var i = 0; i < images.length; i++) {
        var overlay = document.getElementById("ImageOverlay_" + i);
        if (overlay) {
            // A transparent overlay sits on the image; its black background lets the image through.
            SetImage("Image_" + i, images[i]);
            SetImage("ImageOverlay_" + i, overlayImages[i]);
            overlay.style.mixBlendMode = "screen";
        }
        var checkbox = document.getElementById("OverlaysCheckbox_" + i);
        OnClickOverlaysCheckbox(i, checkbox ? checkbox.checked : true);
    }
}

function OnClickOverlaysCheckbox(index, checked) {
    var overlay = document.getElementById("ImageOverlay_" + index);
    if (overlay) {
        overlay.style.visibility = checked ? "visible" : "hidden";
    } else {
        SetImage("Image_" + index, checked ? overlayImages[index] : images[index]);
    }
}

function OnClickScratchViewCheckbox(checked) {
    // The scratch view belongs to the last (high magnification) image.
    var index = images.length - 1;
    SetImage("Image_" + index, checked && scratchViewImages[index] ? scratchViewImages[index] : images[index]);
}

function OnUnload() {
}

// Opens a promoted link in a dialog window; returns false so that the page stays where it is.
function PromotedLinksDialog(url) {
    window.open(url, 'PromotedLinksDialog', 'width=800,height=600,resizable=yes,scrollbars=yes');
    return false;
}

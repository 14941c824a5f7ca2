// Shows in .charLeft how many of the 150 characters that a message may hold are left, and keeps
// the message in .txtMessage within them.
$(function () {
    var maximum = 150;
    function countCharacters() {
        var message = $('.txtMessage');
        if (message.val().length > maximum) {
            message.val(message.val().substring(0, maximum));
        }
        $('.charLeft').text(maximum - message.val().length);
    }
    $('.txtMessage').bind('keyup change input', countCharacters);
    countCharacters();
});

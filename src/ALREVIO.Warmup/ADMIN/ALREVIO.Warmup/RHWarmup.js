// ALREVIO Warmup: client script of the Central Administration page.
var $rhWarmup = { $: jQuery.noConflict(true) };

(function ($) {
  function pad(value) {
    return value < 10 ? '0' + value : '' + value;
  }

  function options(select, count, selected) {
    for (var i = 0; i < count; i++) {
      select.append($('<option/>').val(i).text(pad(i)));
    }
    select.val(selected);
  }

  // Lets the user pick hour and minute and writes them into the text box.
  $.fn.rhWarmupTimePicker = function (settings) {
    return this.each(function () {
      var textBox = $(this);
      var hour = $('<select class="rhWarmupHour"/>');
      var minute = $('<select class="rhWarmupMinute"/>');
      options(hour, 24, settings.hour);
      options(minute, 60, settings.minute);

      function write() {
        textBox.val(pad(+hour.val()) + ':' + pad(+minute.val()));
      }

      hour.add(minute).change(write);
      textBox.hide().after(hour, ' : ', minute);
      write();
    });
  };
})($rhWarmup.$);

/*
 * The dashboard gadget's widget: one button that asks the add-on for a new API key and shows it,
 * or the error when the call is refused.
 */
define([
    "dojo/_base/declare",
    "dojo/request/xhr",
    "dijit/_WidgetBase",
    "dijit/_TemplatedMixin"
], function (declare, xhr, _WidgetBase, _TemplatedMixin) {
    return declare([_WidgetBase, _TemplatedMixin], {
        templateString: "<div><button type='button' data-dojo-attach-event='onclick: generate'>Generate a new API key</button>" +
            " <p data-dojo-attach-point='keyNode'></p></div>",

        generate: function () {
            var keyNode = this.keyNode;
            xhr.get("/gardatixapi/v1.0/generateapikey", { handleAs: "json" }).then(function (apiKey) {
                keyNode.textContent = "New API key: " + apiKey;
            }, function (error) {
                keyNode.textContent = "The key was not generated: " + error.message;
            });
        }
    });
});

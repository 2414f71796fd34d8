// The attachments of a view page (View<T>, NakedView<T>), embedded in the program under the name of
// the View class: a file chosen in #fileupload is posted to its data-url (NewAttachment) with its
// name and type in headers; an attachment's button opens it (ViewAttachment), its × removes it
// (RemoveAttachment).
document.addEventListener('click', function (e) {
    var view = e.target.closest('.x-btn-view-attachment');
    if (view) {
        e.preventDefault();
        window.open(view.getAttribute('data-url'), '_blank');
        return;
    }
    var remove = e.target.closest('.x-btn-remove-attachment');
    if (remove) {
        e.preventDefault();
        if (!confirm('Are you sure?')) return;
        fetch(remove.getAttribute('data-url'), { method: 'POST' }).then(function (response) {
            if (response.ok) remove.parentNode.remove();
        });
    }
});
var fileupload = document.getElementById('fileupload');
if (fileupload) {
    fileupload.addEventListener('change', function () {
        Promise.all(Array.from(fileupload.files).map(function (file) {
            return fetch(fileupload.getAttribute('data-url'), {
                method: 'POST',
                headers: { 'X-File-Name': encodeURIComponent(file.name), 'X-File-Type': file.type || 'application/octet-stream' },
                body: file
            });
        })).then(function () { location.reload(); });
    });
}

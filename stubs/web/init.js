// Stand-in for SharePoint's init.js, not SharePoint's own: script on demand, loading the
// registered files after their dependencies and running what waits for them.
var _sod = {};

function _sodEntry(key) {
  return _sod[key] || (_sod[key] = { url: null, deps: [], state: 0, waiting: [] });
}

function RegisterSod(key, url) {
  _sodEntry(key).url = url;
}

function RegisterSodDep(key, dep) {
  _sodEntry(key).deps.push(dep);
}

function ExecuteOrDelayUntilScriptLoaded(func, key) {
  var entry = _sodEntry(key);
  if (entry.state === 2) func(); else entry.waiting.push(func);
}

function EnsureScriptFunc(key) {
  var entry = _sodEntry(key);
  if (entry.state !== 0) return;
  entry.state = 1;
  var pending = entry.deps.length + 1;
  function load() {
    if (--pending > 0) return;
    var script = document.createElement('script');
    script.src = entry.url;
    script.onload = function () {
      entry.state = 2;
      while (entry.waiting.length) entry.waiting.shift()();
    };
    document.getElementsByTagName('head')[0].appendChild(script);
  }
  for (var i = 0; i < entry.deps.length; i++) {
    EnsureScriptFunc(entry.deps[i]);
    ExecuteOrDelayUntilScriptLoaded(load, entry.deps[i]);
  }
  load();
}

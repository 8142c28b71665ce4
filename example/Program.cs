using Plugin;
using Resto.Front.Api;

// The host's part: it loads the plug-in only once the licence server grants its module.
new FrontHost().Load(typeof(EntryPoint));

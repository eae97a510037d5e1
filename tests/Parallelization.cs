// WinForms under Mono (libgdiplus) is not safe when forms on several threads draw at once: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// The in-memory SharePoint farm and the client's current site are process-wide: test classes run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

using Xunit;

// The tests share the program's static settings (registry options, folders, login state).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

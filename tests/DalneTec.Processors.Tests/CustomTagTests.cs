/*
 * Checks the expression tag process. When it is created, and again whenever a source tag changes,
 * it evaluates its expression over the named source tags and writes the result to its own tag.
 * QuickEvaluateExpression evaluates a string once against the same query expressions and gives -1
 * for one that does not parse.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings;
using DalneTec.Processors.CustomTag;
using DalneTec.Tags;
using Xunit;

namespace DalneTec.Processors.Tests;

public class CustomTagTests
{
    [Fact]
    public void ExpressionTagsFollowTheirSourceTagsAndABadExpressionGivesMinusOne()
    {
        var tagStore = new TagStore();
        var a = new TagId("Plant", "A");
        tagStore.AddTag(a, "A", 2.0, 0.0, 1000.0, TagAccess.ReadWrite, TagStatus.DataTag);
        tagStore.AddTag(new TagId("Plant", "B"), "B", 3.0, 0.0, 1000.0, TagAccess.ReadWrite, TagStatus.DataTag);
        TestLocator.Set(new TestSettings(), tagStore);
        var item = new UserDataItem { Name = "Sum", TagType = TypeOfTag.Expression, QueryExpressionString = "Plant_A * 10 + Plant_B" };
        item.QueryExpressions.Add(new QueryExpression(0) { SelectedTag = "Plant_A" });
        item.QueryExpressions.Add(new QueryExpression(1) { SelectedTag = "Plant_B" });
        tagStore.AddTag(item.TagId, "Sum", 0.0, -10000.0, 10000.0, TagAccess.Read, TagStatus.DataTag);

        var process = new CustomExpressionEvaluationProcess(item);
        // 2 * 10 + 3 = 23, computed when the process is constructed.
        Assert.Equal(23.0, tagStore.ReadTagValue<double>(item.TagId));
        tagStore.UpdateTag(a, 5.0);
        // After A becomes 5 the result is 5 * 10 + 3 = 53; the update lands asynchronously, hence
        // the wait.
        Assert.True(TestLocator.WaitFor(() => tagStore.ReadTagValue<double>(item.TagId) == 53.0));
        process.Dispose();

        // Uses A's current value of 5: 5 * 6 + 2 = 32.
        Assert.Equal(32.0, CustomExpressionEvaluationProcess.QuickEvaluateExpression(item.QueryExpressions, "Plant_A * 6 + 2"));
        Assert.Equal(-1.0, CustomExpressionEvaluationProcess.QuickEvaluateExpression(item.QueryExpressions, "Plant_A * (2 +"));
    }
}

/*
 * Eleven chat message kinds with fixed values 0 to 10, covering text, cards, links, pills,
 * progress and an indicator.
 */
namespace LannoTro.Models;

public enum ChatMessageKind
{
    UserText = 0,
    AssistantText = 1,
    ResultCard = 2,
    ResultsSummaryLink = 3,
    FileAnalysisProgress = 4,
    FilesReadyLink = 5,
    TagPills = 6,
    UploadAction = 7,
    UploadProgress = 8,
    SearchFilterPills = 9,
    ListeningIndicator = 10,
}
